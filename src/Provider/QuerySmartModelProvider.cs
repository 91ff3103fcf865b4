/*
 * Maps Query kernel objects and their items to SMQuery models. Load builds the query model with
 * its filter class and one item model for each child item, each parented to the query model.
 * SaveDependencies sets the filter class, then reconciles the item relations by name. It unlinks
 * items absent from the model and links model items that already exist in the kernel, but it never
 * creates QueryItem objects itself.
 */
using System.Collections.Generic;

using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Provider
{
    public class QuerySmartModelProvider : IndividualSmartModelProvider<SMQuery, Query>
    {
        protected override Query Find(CYVIVEXEnvironment environment, SMQuery sm)
        {
            return this.FindQuery(environment, sm.UBIKID, sm.Name);
        }

        protected override SMQuery Load(CYVIVEXEnvironment environment, SMQuery descriptor, Query instance)
        {
            SMQuery result = CommonAccess.SmartModelFactory.CreateQuerySmartModel(instance, null);
            SMMetaClass filterClass = null;
            if (instance.FilterClass != null)
            {
                filterClass = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(instance.FilterClass, null);
            }
            result.FilterClass = filterClass;
            // Clearing first makes the list hold only the instance's current items, whatever the
            // factory put there.
            result.QueryItems.Clear();
            CYVIVEXClassList<QueryItem> items = instance.QueryItems();
            foreach (QueryItem child in items)
            {
                SMQueryItem smqi = CommonAccess.SmartModelFactory.CreateQueryItemSmartModel(child, result);
                result.QueryItems.Add(smqi);
            }
            return result;
        }

        protected override Query Create(CYVIVEXEnvironment environment, SMQuery sm)
        {
            return this.CreateQuery(environment, sm.UBIKID, sm.Name, sm.Namespace);
        }

        protected override void SaveDependencies(CYVIVEXEnvironment environment, SMQuery smartModel, Query instance)
        {
            // With no FilterClass, the null-conditional operators pass a null ID, name and flag,
            // and whatever the lookup returns is assigned.
            MetaClass filterClass = FindMetaClass(environment, smartModel.FilterClass?.UBIKID, smartModel.FilterClass?.Name, smartModel.FilterClass?.IsSystemObject);
            instance.FilterClass = filterClass;

            Relationship itemRelation;
            // The success result is ignored, so itemRelation may be null below.
            environment.TryGetCustomizedSystemObject<Relationship>(SystemObjects.RELQUERYITEM, out itemRelation);

            // Clone items for later processing
            SMCollection<SMQueryItem> givenItems = new SMCollection<SMQueryItem>(smartModel.QueryItems, true);

            // Delete relationship and item content
            foreach (QueryItem existingItem in instance.QueryItems())
            {
                // Example: the query holds q1 and q2 and the model lists q2 and q3. q1 is unlinked
                // and saved, q2 is kept, and q3 is looked up and linked.
                SMQueryItem givenItem = givenItems.Find(m => existingItem.Name.Equals(m.Name));
                if (givenItem == null)
                {
                    instance.RemoveRelation(itemRelation, existingItem);
                    // Only the relation is removed; the item itself is saved, not deleted.
                    existingItem.Save();
                }
                else
                {
                    givenItems.Remove(givenItem);
                }
            }

            // Add relation between query and item
            foreach (SMQueryItem newSMItem in givenItems)
            {
                QueryItem newItem = this.FindQueryItem(environment, newSMItem.UBIKID, newSMItem.Name);
                // Model items with no matching kernel QueryItem are skipped without notice.
                if (newItem != null)
                {
                    instance.AddRelation(itemRelation, newItem);
                    newItem.Save();
                }
            }
        }
    }
}
