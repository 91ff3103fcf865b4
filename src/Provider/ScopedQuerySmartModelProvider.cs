/*
 * Maps a scoped query smart model onto a QueryScope found or created by UBIKID and name. Load
 * rebuilds the model from the scope: an SMQuery whose filter class comes from the scope's query,
 * plus one SMScopedQueryItem for each base MetaProperty, each wrapping the relation data of the
 * shared scopedQuery2MetaProperty relationship. Saving dependencies first points the scope at the
 * target query and saves it, then brings the scope's MetaProperty links in line with the model's
 * item list by removing links with no matching item and adding links for unmatched items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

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
    public class ScopedQuerySmartModelProvider : IndividualSmartModelProvider<SMScopedQuery, QueryScope>
    {
        protected override QueryScope Find(CYVIVEXEnvironment environment, SMScopedQuery sm)
        {
            return this.FindQueryScope(environment, sm.UBIKID, sm.Name);
        }

        /// <summary>
        /// The result is built from the stored scope alone.
        /// </summary>
        protected override SMScopedQuery Load(CYVIVEXEnvironment environment, SMScopedQuery descriptor, QueryScope instance)
        {
            //Create SMScopedQuery
            var filterClass = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(((Query)instance.QueryInstance).FilterClass, null);
            var query = CommonAccess.SmartModelFactory.CreateQuerySmartModel((Query)instance.QueryInstance, null);
            query.FilterClass = filterClass;
            SMScopedQuery result = null;

            //Creation of SMScopedQueryItem
            var baseMetaProperties = instance.EvaluateBaseMetaPropertyCollection();
            Relationship rel = null;
            environment.TryGetCustomizedSystemObject((SystemObjects)SystemObjects.scopedQuery2MetaProperty, out rel); //Relationship scopedQuery2MetaProperty
            // The scoped query is created before the loop so each item can be given it as parent.
            result = CommonAccess.SmartModelFactory.CreateScopedQuerySmartModel(query, null);
            foreach (MetaProperty mp in baseMetaProperties)
            {
                var queryItem = ((Query)instance.QueryInstance).QueryItems().Find(item => item.Name == mp.Name);
                SMQueryItem queryItemSM = CommonAccess.SmartModelFactory.CreateQueryItemSmartModel(queryItem, query);

                RelationData relData = instance.GetRelationDataObject(rel, mp);
                SMScopedQueryItem scopedQueryItemSM = CommonAccess.SmartModelFactory.CreateScopedQueryItemSmartModel(relData, queryItemSM, result);
                result.ScopedQueryItems.Add(scopedQueryItemSM);
            }

            return result;
        }

        protected override QueryScope Create(CYVIVEXEnvironment environment, SMScopedQuery sm)
        {
            return this.CreateQueryScope(environment, sm.UBIKID, sm.Name, sm.Namespace);
        }

        /// <summary>
        /// Resolves the query named by the model's SMObject, assigns it to the scope and saves the
        /// scope at once.
        /// </summary>
        protected void SaveTargetQuery(CYVIVEXEnvironment environment, SMScopedQuery scopeSM, QueryScope scope)
        {
            Query query = this.FindQuery(environment, scopeSM.SMObject.UBIKID, scopeSM.SMObject.Name);
            scope.QueryInstance = query;
            scope.Save();
        }

        /// <summary>
        /// The target query is set and saved before the links are reconciled.
        /// </summary>
        protected override void SaveDependencies(CYVIVEXEnvironment environment, SMScopedQuery smartModel, QueryScope instance)
        {
            this.SaveTargetQuery(environment, smartModel, instance);
            this.SaveQueryItems(environment, smartModel, instance);
        }
        
        /// <summary>
        /// queryItems starts as the model's items; each one that matches a linked MetaProperty is
        /// taken out, so after the first loop it holds only the items still to add. Example: scope
        /// links A and B, model lists B and C; A's link is removed, B is left as is, C is added.
        /// </summary>
        protected void SaveQueryItems(CYVIVEXEnvironment environment, SMScopedQuery scopeSM, QueryScope scope)
        {
            //Check if necessary to update QueryItems: Only possible when saving a Scope Query that already existed.
            Relationship rel;
            environment.TryGetCustomizedSystemObject((SystemObjects)SystemObjects.scopedQuery2MetaProperty, out rel);

            var queryItems = new SMCollection<SMScopedQueryItem>(scopeSM.ScopedQueryItems, true);

            foreach (MetaProperty mp in scope.MetaProperties())
            {
                //Find for a QueryItem in SM
                SMScopedQueryItem existingItem = queryItems.Find(item => mp.Name.Equals(item.Name));
                if (existingItem != null)
                {
                    queryItems.Remove(existingItem);
                }
                else
                {
                    //Remove MetaProperty from QueryScope.
                    scope.RemoveRelation(rel, mp);
                }
            }

            //Add new entries to QueryScope that were present in the SM
            foreach (SMScopedQueryItem sm in queryItems)
            {
                // Items whose MetaProperty cannot be found through the filter class smart model,
                // or not resolved in the environment, get no link and are skipped without error.
                var mp = sm.SMObject?.Query?.FilterClass?.AllMetaProperties()?.Find(m => m.MetaProperty.Name == sm.SMObject.Name)?.MetaProperty;
                if (mp != null)
                {
                    MetaProperty metaProperty = this.FindMetaProperty(environment, mp.UBIKID, mp.Name);
                    if (metaProperty != null)
                    {
                        scope.AddRelation(rel, metaProperty);
                    }
                }
            }
        }
    }
}
