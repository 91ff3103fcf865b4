/*
 * Maps selective item smart models to stored SelectiveItem objects, each belonging to a selective
 * list. An item is found by its list's UBIKID and name plus its own value. Loading rebuilds the
 * owning list's model from the stored list so the item model can point at it. Creation builds the
 * item from the selective list item meta class and links it into its list, creating that list
 * first when it does not exist.
 */
using System;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Provider
{
    public class SelectiveItemSmartModelProvider : IndividualSmartModelProvider<SMSelectiveItem, SelectiveItem>
    {
        protected override SelectiveItem Find(CYVIVEXEnvironment environment, SMSelectiveItem sm)
        {
            // The null-conditional access passes null for the list's id and name when the model
            // has no list.
            return FindSelectiveItem(environment, sm.SelectiveList?.UBIKID, sm.SelectiveList?.Name, sm.Value);
        }
        protected override SMSelectiveItem Load(CYVIVEXEnvironment environment, SMSelectiveItem descriptor, SelectiveItem instance)
        {
            SMSelectiveList selectiveList = null;
            
            SelectiveList baseList = FindSelectiveList(environment, descriptor.SelectiveList.UBIKID, descriptor.SelectiveList.Name);
            selectiveList = CommonAccess.SmartModelFactory.CreateSelectiveListSmartModel(baseList);
            
            return CommonAccess.SmartModelFactory.CreateSelectiveItemSmartModel(instance, selectiveList);
        }
        protected override SelectiveItem Create(CYVIVEXEnvironment environment, SMSelectiveItem sm)
        {
            SelectiveItem instance = null;
            // Items whose model list is a system object are not created, and null is returned for
            // them.
            if (sm.SelectiveList == null || !sm.SelectiveList.IsSystemObject)
            {
                MetaClass selectiveItemMetaClass;
                environment.TryGetCustomizedSystemObject(SystemObjects.SelectiveListItem, out selectiveItemMetaClass);
                instance = (SelectiveItem)selectiveItemMetaClass.CreateNewInstance();
                instance.Name = sm.Name;
                instance.Namespace = sm.Namespace;

                Relationship r_listHasItems;
                environment.TryGetCustomizedSystemObject(SystemObjects.R_SelectiveListHasItems, out r_listHasItems);
                
                if (sm.SelectiveList != null)
                {
                    SelectiveList selectiveList = FindSelectiveList(environment, sm.SelectiveList.UBIKID, sm.SelectiveList.Name);
                    if (selectiveList == null)
                    {
                        selectiveList = CreateSelectiveList(environment, sm.SelectiveList.Name, sm.SelectiveList.Namespace);
                        // A newly created list takes its type from the model list's data type,
                        // cast to int.
                        selectiveList.Type = (int)sm.SelectiveList.DataType.CYVIVEXValue;
                    }
                    // The item is linked into the list and the list is saved before the item's
                    // value is set from the model.
                    selectiveList.AddRelation(r_listHasItems, instance);
                    selectiveList.Save();
                }
                instance.Value = sm.Value;
            }
            return instance;
        }
        protected override void SaveDetails(CYVIVEXEnvironment environment, SelectiveItem instance, SMSelectiveItem smartModel)
        {
            base.SaveDetails(environment, instance, smartModel);
            instance.Value = smartModel.Value;
        }
        /// <summary>
        /// Nothing is written here; list membership is set up only in Create.
        /// </summary>
        protected override void SaveDependencies(CYVIVEXEnvironment environment, SMSelectiveItem smartModel, SelectiveItem instance)
        {
        }
    }
}
