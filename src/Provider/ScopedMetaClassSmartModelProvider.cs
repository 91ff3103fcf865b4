/*
 * Converts scoped meta-class smart models (SMScopedMetaClass) to and from MetaClassScope objects,
 * in both directions. Find looks up an existing scope, and Create builds a new one with its target
 * meta class. Load builds the smart model from a scope in this order: target class,
 * classifications, scoped meta properties, then creation and deletion rights read from the
 * descriptor's context. SaveDependencies goes the other way. It sets the target class, finds or
 * creates the context, syncs classifications and meta properties against the smart model, and
 * finally writes the rights. Relationships are looked up through the environment's customized
 * system objects.
 */
using System;
using CYVIVEX.Content.ACM;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Models.ACM;
using System.Collections.Generic;
using CYVIVEX.SmartModelling.Common.Models.Enum;

namespace CYVIVEX.SmartModelling.Common.Provider
{
    public class ScopedMetaClassSmartModelProvider : IndividualSmartModelProvider<SMScopedMetaClass, MetaClassScope>
    {
        protected override MetaClassScope Find(CYVIVEXEnvironment environment, SMScopedMetaClass sm)
        {
            // The target class name is passed as null when the smart model has no SMObject, so the
            // lookup then relies on UBIKID and scope name.
            return FindMetaClassScope(environment, sm.UBIKID, sm.Name, sm.SMObject != null ? sm.SMObject.Name : null);
        }

        protected override SMScopedMetaClass Load(CYVIVEXEnvironment environment, SMScopedMetaClass descriptor, MetaClassScope instance)
        {
            // Stays null when the scope has no target meta class, and the scoped smart model is
            // then created with a null meta class.
            SMMetaClass smMetaClass = null;
            if (instance.TargetMetaClass != null)
            {
                smMetaClass = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(instance.TargetMetaClass);
            }
            var smScope = CommonAccess.SmartModelFactory.CreateScopedMetaClassSmartModel(instance, smMetaClass);

            // The null-conditional operators let a descriptor without a context yield a null ctx.
            // Rights are then left at the smart model's defaults, while Context is still copied
            // from the descriptor.
            var ctx = FindContext(environment, descriptor.Context?.UBIKID, descriptor.Context?.Name);
            smScope.Context = descriptor.Context;
            LoadClassifications(smScope, instance);
            LoadMetaProperties(environment, smScope, instance);
            LoadCreationAndDeletionRights(ctx, instance, smScope);

            return smScope;
        }

        /// <summary>
        /// Nothing is set when the context is null. Deletion is only queried for MetaClassScope,
        /// and other scope types get NotAllowed. The enum is kept as both its name and its integer
        /// value, so the save path can cast it back.
        /// </summary>
        protected void LoadCreationAndDeletionRights(Context context, IContextScope scope, SMScopedMetaClass smScope)
        {
            if (context != null)
            {
                smScope.CreationAllowed = context.IsCreationAllowed(scope);
                var deleteConfig = scope is MetaClassScope
                    ? context.IsDeletionAllowed(((MetaClassScope)scope).TargetMetaClass)
                    : ACMDeleteConfiguration.NotAllowed;
                smScope.DeleteConfig = new SMACMDeleteConfig(deleteConfig.ToString(), (int)deleteConfig);
            }
        }


        protected void LoadMetaProperties(CYVIVEXEnvironment environment, SMScopedMetaClass smScope, MetaClassScope scope)
        {
            // Clearing first keeps repeated loads from piling up entries on the same smart model.
            smScope.ScopedProperties.Clear();
            Relationship scopeProperty;
            // This relationship links a scope to its meta properties and is used below to fetch
            // the link data for each property.
            environment.TryGetCustomizedSystemObject(SystemObjects.MetaProperty, out scopeProperty);

            var metaprops = scope.MetaProperties();
            foreach (var mp in metaprops)
            {
                var mpSm = CommonAccess.SmartModelFactory.CreateMetaPropertySmartModel(mp);

                var relData = scope.GetRelationDataObject(scopeProperty, mp);
                // Only meta properties that have link data on this scope become scoped properties,
                // and Contains skips duplicates.
                if (relData != null)
                {
                    var scopeProp = CommonAccess.SmartModelFactory.CreateScopedMetaPropertySmartModel(relData, mpSm, smScope);
                    if (!smScope.ScopedProperties.Contains(scopeProp))
                    {
                        smScope.ScopedProperties.Add(scopeProp);
                    }
                }
            }
        }

        protected void LoadClassifications(SMScopedMetaClass smScope, MetaClassScope scope)
        {
            smScope.ScopedClassifications.Clear();

            // A null ClassificationInterfaces leaves the cleared list empty.
            if (scope.ClassificationInterfaces != null)
            {
                foreach (var interf in scope.ClassificationInterfaces)
                {
                    var sm = CommonAccess.SmartModelFactory.CreateClassificationSmartModel(interf);
                    if (!smScope.ScopedClassifications.Contains(sm))
                    {
                        smScope.ScopedClassifications.Add(sm);
                    }
                }
            }
        }    

        protected override MetaClassScope Create(CYVIVEXEnvironment environment, SMScopedMetaClass sm)
        {
            MetaClass mc = null;
            if (sm.SMObject != null)
            {
                // The target class is only looked up when SMObject is present; otherwise the new
                // scope gets a null meta class.
                mc = FindMetaClass(environment, sm.SMObject.UBIKID, sm.SMObject.Name, sm.SMObject.IsSystemObject);
            }
            return CreateMetaClassScope(environment, sm.UBIKID, sm.Name, sm.Namespace, mc);
        }


        protected override void SaveDependencies(CYVIVEXEnvironment environment, SMScopedMetaClass smartModel, MetaClassScope instance)
        {
            // The target class is set and saved before the context and relations are handled.
            var mc = SaveTargetMetaClass(environment, smartModel, instance);

            Context ctx = null;
            if (smartModel.Context != null)
            { 
                ctx = FindContext(environment, smartModel.Context.UBIKID, smartModel.Context.Name);
                // A missing context is created so that rights can still be written for it.
                if (ctx == null)
                {
                    ctx = CreateContext(environment, smartModel.Context.UBIKID, smartModel.Context.Name, smartModel.Context.Namespace);
                }
            }

            SaveClassifications(environment, smartModel, instance);
            SaveMetaProperties(environment, smartModel, instance);
            // Rights come last and connect the scope to the context before the flags are set.
            SaveCreationAndDeletionRights(environment, smartModel, instance, ctx);
        }

        private void SaveCreationAndDeletionRights(CYVIVEXEnvironment environment, SMScopedMetaClass smScope, MetaClassScope scope, Context ctx)
        {
            if (ctx != null)
            {
                // The scope must be related to the context before creation and deletion rights are
                // stored on it.
                MakeSureScopeIsConnectedToContext(environment, scope, ctx);

                ctx.SetCreationAllowed(scope, null, smScope.CreationAllowed);
                // A missing DeleteConfig is written as NotAllowed rather than left unchanged.
                if (smScope.DeleteConfig != null)
                {
                    ctx.SetDeletionAllowed(scope.TargetMetaClass, (ACMDeleteConfiguration)smScope.DeleteConfig.Value);
                }
                else
                {
                    ctx.SetDeletionAllowed(scope.TargetMetaClass, ACMDeleteConfiguration.NotAllowed);
                }
            }
        }

        protected void MakeSureScopeIsConnectedToContext(CYVIVEXEnvironment environment, MetaClassScope scope, Context ctx)
        {
            Relationship contextScopeRel;
            environment.TryGetCustomizedSystemObject(SystemObjects.ContextScope, out contextScopeRel);

            // The relation is added and both objects saved only when no link exists, which avoids
            // duplicate links.
            var relData = ctx.GetRelationDataObject(contextScopeRel, scope);
            if (relData == null)
            {
                ctx.AddRelation(contextScopeRel, scope);
                scope.Save();
                ctx.Save();
            }
        }

        protected void SaveMetaProperties(CYVIVEXEnvironment environment, SMScopedMetaClass scopeSM, MetaClassScope scope)
        {
            Relationship scopeProperty;
            environment.TryGetCustomizedSystemObject(SystemObjects.MetaProperty, out scopeProperty);

            // The smart model's list is copied, so removals below don't change it. Entries whose
            // ACMStatus is null or None are dropped, so an existing link for such an entry is
            // removed in the loop below.
            var mps = new List<SMScopedMetaProperty>(scopeSM.ScopedProperties);
            mps.RemoveAll(m => m.ACMStatus == null || m.ACMStatus.Value == (int)ACMStatus.None);

            // The current properties are matched to the model by Name. For example, if the scope
            // holds A and B and the model lists B and C, A is unlinked, B is kept and removed from
            // mps, and C remains to be added.
            foreach (var mp in scope.MetaProperties())
            {
                var metaProperty = mps.Find(item => mp.Name.Equals(item.Name));
                if (metaProperty != null)
                {
                    mps.Remove(metaProperty);
                }
                else // remove
                {
                    var relData = scope.GetRelationDataObject(scopeProperty, mp);
                    if (relData != null)
                    {
                        scope.RemoveRelation(scopeProperty, mp);
                    }
                }
            }

            foreach (var mp in mps)
            {
                // Whatever is left in mps is not yet linked; each is resolved by its SMObject's
                // UBIKID and name, then linked.
                var metaProp = FindMetaProperty(environment, mp.SMObject.UBIKID, mp.SMObject.Name);
                scope.AddRelation(scopeProperty,metaProp);
            }
        }

        protected void SaveClassifications(CYVIVEXEnvironment environment, SMScopedMetaClass scopeSM, MetaClassScope scope)
        {
            Relationship classifications;
            environment.TryGetCustomizedSystemObject(SystemObjects.ContextClassificationInterfaceScope, out classifications);

            // The model's classifications are copied so matched entries can be struck off without
            // touching scopeSM.
            var scopeClassifications = new SMCollection<SMClassification>(scopeSM.ScopedClassifications, true);

            foreach (var cls in scope.ClassificationInterfaces)
            {
                // Existing interfaces are matched by UID against the model's UBIKID. A match is
                // kept, and no match unlinks the interface.
                var scCls = scopeClassifications.Find(item => cls.UID.Equals(item.UBIKID));
                if (scCls != null)
                {
                    scopeClassifications.Remove(scCls);
                }
                else
                {
                    scope.RemoveRelation(classifications, cls);
                }
            }   

            // add new classifications
            foreach (var cl in scopeClassifications)
            {
                // Remaining classifications are resolved as meta classes by UBIKID, and ids that
                // resolve to null are skipped.
                var clMc = environment.CYVIVEXDataFactory().MetaClass(cl.UBIKID);
                if (clMc != null)
                {
                    scope.AddRelation(classifications, clMc);
                }
            }
        }

        /// <summary>
        /// The scope is only saved when the target class is found. The return value is null if
        /// SMObject is absent or the lookup fails.
        /// </summary>
        protected MetaClass SaveTargetMetaClass(CYVIVEXEnvironment environment, SMScopedMetaClass scopeSM, MetaClassScope scope)
        {
            MetaClass mc = null;
            if (scopeSM.SMObject != null)
            {
                mc = FindMetaClass(environment, scopeSM.SMObject.UBIKID, scopeSM.SMObject.Name, scopeSM.SMObject.IsSystemObject);
                if (mc != null)
                {
                    scope.TargetMetaClass = mc;
                    scope.Save();
                }
            }
            return mc;
        }
    }
}
