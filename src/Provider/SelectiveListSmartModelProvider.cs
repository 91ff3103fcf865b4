/*
 * Maps selective list smart models to stored SelectiveList objects, found by UBIKID and name.
 * Loading builds the list model together with a model for every stored item, each pointing back at
 * the list model. Saving writes the data type for lists that are not system lists and unlinks
 * stored items whose value no longer appears in the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Provider
{
    public class SelectiveListSmartModelProvider : IndividualSmartModelProvider<SMSelectiveList, SelectiveList>
    {
        protected override SelectiveList Find(CYVIVEXEnvironment environment, SMSelectiveList sm)
        {
            return FindSelectiveList(environment, sm.UBIKID, sm.Name);
        }
        protected override SMSelectiveList Load(CYVIVEXEnvironment environment, SMSelectiveList descriptor, SelectiveList instance)
        {
            SMSelectiveList sm = CommonAccess.SmartModelFactory.CreateSelectiveListSmartModel(instance);
            // The factory's item collection is cleared and refilled from the stored items; an item
            // equal to one already collected is not added twice, but still gets its back
            // reference.
            sm.SelectiveItems.Clear();
            foreach (SelectiveItem item in instance.Items())
            {
                SMSelectiveItem listitem = CommonAccess.SmartModelFactory.CreateSelectiveItemSmartModel(item, sm);
                if (!sm.SelectiveItems.Contains(listitem))
                {
                    sm.SelectiveItems.Add(listitem);
                }
                listitem.SelectiveList = sm;
            }
            return sm;
        }
        protected override SelectiveList Create(CYVIVEXEnvironment environment, SMSelectiveList sm)
        {
            return CreateSelectiveList(environment, sm.Name, sm.Namespace);
        }
        protected override void SaveDetails(CYVIVEXEnvironment environment, SelectiveList instance, SMSelectiveList smartModel)
        {
            base.SaveDetails(environment, instance, smartModel);

            // System selective lists keep their own type, and only other lists take the model's
            // data type.
            if (!(instance is SystemSelectiveList))
            {
                instance.Type = (int)smartModel.DataType.CYVIVEXValue;
            }
        }

        protected override void SaveDependencies(CYVIVEXEnvironment environment, SMSelectiveList smartModel, SelectiveList instance)
        {
            Relationship r_list2items = null;
            environment.TryGetCustomizedSystemObject(SystemObjects.R_SelectiveListHasItems, out r_list2items);

            List<ISelectiveItem> removeItems = instance.Items();

            SMCollection<SMSelectiveItem> remaining = new SMCollection<SMSelectiveItem>(smartModel.SelectiveItems, true);

            foreach (SelectiveItem item in removeItems)
            {
                // Values match when both are null or their ToString texts are equal, so a stored 5
                // matches a model "5"; stored A and B against model A keep A and unlink B.
                SMSelectiveItem existing = smartModel.SelectiveItems.FirstOrDefault(i => (i.Value == null && item.Value == null) || (i.Value != null && i.Value.ToString().Equals(item.Value?.ToString())));
                if (existing == null)
                {
                    // Only the relation is removed, and this method links no model item that lacks
                    // a stored match.
                    instance.RemoveRelation(r_list2items, item);
                } else
                {
                    remaining.Remove(existing);
                }
            }
        }
    }
}
