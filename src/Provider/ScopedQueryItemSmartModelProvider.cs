/*
 * Maps a scoped query item smart model onto the RelationData that links a QueryScope to one
 * MetaProperty through the customized scopedQuery2MetaProperty relationship. Find and Create both
 * resolve the scope by UBIKID and name and then ask it for the relation data of that relationship
 * and property; Create also makes the scope and the link when they are absent. Load goes the other
 * way: it builds a small SMQuery/SMScopedQuery wrapper around the scope's query, wraps the
 * relation data in an SMScopedQueryItem, and reads priority, order, lock and visibility from
 * system properties. SaveDetails writes those same four values back, turning the smart model's
 * numeric ACM status into a lock status and a visibility number.
 */
using System;

using CYVIVEX.Kernel;
using CYVIVEX.Kernel.Content.Service;
using CYVIVEX.Kernel.RelationLegacy;
using CYVIVEX.Kernel.Designer;
using CYVIVEX.Kernel.Designer.Cms;
using CYVIVEX.Kernel.Designer.Cms.Definition;
using CYVIVEX.Content.ACM;

using CYVIVEX.SmartModelling.Common;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Models.ACM;
using CYVIVEX.SmartModelling.Common.Models.Enum;

namespace CYVIVEX.SmartModelling.Common.Provider
{
    public class ScopedQueryItemSmartModelProvider : IndividualSmartModelProvider<SMScopedQueryItem, RelationData>
    {
        /// <summary>
        /// Finds the existing link. The MetaProperty is picked from the filter class's own
        /// MetaProperties by an exact, case-sensitive name match against the item name.
        /// </summary>
        protected override RelationData Find(CYVIVEXEnvironment environment, SMScopedQueryItem sm)
        {
            MetaClass filterClass = this.FindMetaClass(environment, sm.SMObject.Query.FilterClass.UBIKID, sm.SMObject.Query.FilterClass.Name, sm.SMObject.Query.FilterClass.IsSystemObject);
            MetaProperty mp = filterClass.MetaProperties.Find(i => i.Name.Equals(sm.SMObject.Name));

            Relationship rel;
            // Every method in this file and in ScopedQuerySmartModelProvider fetches the same
            // customized relationship, so links written by one are found by the others.
            environment.TryGetCustomizedSystemObject((SystemObjects)SystemObjects.scopedQuery2MetaProperty, out rel);

            //Access query scope
            QueryScope queryScope = this.FindQueryScope(environment, sm.QueryScope.UBIKID, sm.QueryScope.Name);
            return queryScope.GetRelationDataObject(rel,mp);
        }

        /// <summary>
        /// Returns null when the descriptor's QueryScope cannot be found, so callers must allow a
        /// null model.
        /// </summary>
        protected override SMScopedQueryItem Load(CYVIVEXEnvironment environment, SMScopedQueryItem descriptor, RelationData instance)
        {
            SMScopedQueryItem result = null;

            QueryScope queryScope = this.FindQueryScope(environment, descriptor.QueryScope.UBIKID, descriptor.QueryScope.Name);
            if (queryScope != null)
            {
                //Create minimal SMQuery (used by SMScopedQueryItem). Only FilterClass and NamespaceShortcuts are necessary. Info will be loaded when DetailForm requests for the data.
                SMQuery querySM = CommonAccess.SmartModelFactory.CreateQuerySmartModel((Query)queryScope.QueryInstance, descriptor.SMObject.Query.FilterClass);
                // The filter class passed to the factory above is replaced by one built from the
                // scope's live query, so the model reflects the stored query rather than the
                // descriptor.
                SMMetaClass filterClassSM = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(queryScope.QueryInstance.FilterClass, null);
                querySM.FilterClass = filterClassSM;
                SMScopedQuery sqSM = CommonAccess.SmartModelFactory.CreateScopedQuerySmartModel(querySM, null);

                //Create real SMQueryItem
                var interiorQueryItem = ((Query)queryScope.QueryInstance).QueryItems().Find(item => item.Name == descriptor.SMObject.Name);
                SMQueryItem queryItemSM = CommonAccess.SmartModelFactory.CreateQueryItemSmartModel(interiorQueryItem, querySM);

                //Create SMScopedQueryItem
                result = CommonAccess.SmartModelFactory.CreateScopedQueryItemSmartModel(instance, queryItemSM, sqSM);

                //Read values
                result.Priority = (int?)this.ReadSystemPropertyValue(instance, SystemStrings.smPriority) ?? 0;
                // A system property that reads as null falls back to 0, both here and for Priority
                // above.
                result.OrderID = (int?)this.ReadSystemPropertyValue(instance, SystemStrings.sortOrder) ?? 0;

                // A missing lock status counts as NOT_LOCKED and a missing visibility as VISIBLE,
                // so an item with no stored values loads as plainly visible.
                LockStatus lockstatus = (LockStatus?)this.ReadSystemPropertyValue(instance, SystemStrings.isReadOnly) ?? LockStatus.NOT_LOCKED;
                CYVIVEX.Content.ACM.ACMVisibility visibility = (CYVIVEX.Content.ACM.ACMVisibility?)this.ReadSystemPropertyValue(instance, SystemStrings.visibility) ?? CYVIVEX.Content.ACM.ACMVisibility.VISIBLE;

                // Stored VISIBLE with READ_ONLY maps to WRITABLE, stored VISIBLE with any other
                // lock maps to VISIBLE, and every other stored visibility maps to HIDDEN.
                Models.Enum.ACMVisibility smVisibility;
                if (visibility == CYVIVEX.Content.ACM.ACMVisibility.VISIBLE)
                {
                    if (lockstatus == LockStatus.READ_ONLY)
                    {
                        smVisibility = Models.Enum.ACMVisibility.WRITABLE;
                    }
                    else
                    {
                        smVisibility = Models.Enum.ACMVisibility.VISIBLE;
                    }
                }
                else
                {
                    smVisibility = Models.Enum.ACMVisibility.HIDDEN;
                }
                result.ACMStatus = SMACMStatusExtensions.GetSMACMStatus(smVisibility);
            }
            return result;
        }

        /// <summary>
        /// Finds the scope or creates it, then links the MetaProperty named by the item and returns
        /// the relation data for that pair.
        /// </summary>
        protected override RelationData Create(CYVIVEXEnvironment environment, SMScopedQueryItem sm)
        {
            Relationship rel;
            environment.TryGetCustomizedSystemObject((SystemObjects)SystemObjects.scopedQuery2MetaProperty, out rel);

            //Access query scope
            QueryScope queryScope = this.FindQueryScope(environment, sm.QueryScope.UBIKID, sm.QueryScope.Name);
            if (queryScope == null)
            {
                queryScope = this.CreateQueryScope(environment, sm.QueryScope.UBIKID, sm.QueryScope.Name, sm.QueryScope.Namespace);
            }

            //Access the related MetaProperty
            MetaProperty metaProperty = null;

            // The filter class smart model's MetaProperty is matched by name; any null along the
            // chain leaves mp null, so no relation is added and metaProperty stays null in the
            // final call.
            var mp = sm.SMObject?.Query?.FilterClass?.AllMetaProperties()?.Find(m => m.MetaProperty?.Name == sm.SMObject.Name)?.MetaProperty;
            if (mp != null)
            {
                // The smart model's MetaProperty is resolved to the kernel object by UBIKID and
                // name before it can be linked.
                metaProperty = this.FindMetaProperty(environment, mp.UBIKID, mp.Name);
                if (metaProperty != null)
                {
                    queryScope.AddRelation(rel, metaProperty);
                }
            }

            return queryScope.GetRelationDataObject(rel,metaProperty);
        }

        /// <summary>
        /// ACMStatus 3 stores READ_ONLY with visibility 0, status 2 stores NOT_LOCKED with
        /// visibility 0, null also gives NOT_LOCKED with 0, and any other value, for example 1,
        /// gives NOT_LOCKED with visibility -1.
        /// </summary>
        protected override void SaveDetails(CYVIVEXEnvironment environment, RelationData instance, SMScopedQueryItem smartModel)
        {
            base.SaveDetails(environment, instance, smartModel);

            bool store = false;
            int visibility = 0;
            if (smartModel.ACMStatus != null)
            {
                if (smartModel.ACMStatus == 3)
                {
                    store = true;
                }
                else if (smartModel.ACMStatus != 2)
                {
                    visibility = -1;
                }
            }

            //Write values
            this.WriteSystemPropertyValue(instance, SystemStrings.smPriority, smartModel.Priority);
            this.WriteSystemPropertyValue(instance, SystemStrings.sortOrder, smartModel.OrderID);
            this.WriteSystemPropertyValue(instance, SystemStrings.isReadOnly, store ? LockStatus.READ_ONLY : LockStatus.NOT_LOCKED);

            //Write visibility property
            this.WriteSystemPropertyValue(instance, SystemStrings.visibility, visibility);
        }

        /// <summary>
        /// Nothing to save here; the relation itself is added in Create.
        /// </summary>
        protected override void SaveDependencies(CYVIVEXEnvironment environment, SMScopedQueryItem smartModel, RelationData instance)
        {
        }

    }
}
