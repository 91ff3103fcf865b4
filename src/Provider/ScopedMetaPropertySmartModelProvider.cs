/*
 * Maps SMScopedMetaProperty smart models to RelationData records, each linking a meta class scope
 * to a meta property through the customized SCOPEMETAPROPERTY_RELATIONSHIP system relationship.
 * Find and Load first resolve the scope from the descriptor's scope identifier and names. Load
 * then rebuilds the scoped meta class, meta property and scoped property models and reads
 * priority, order and access details from the relation. Create builds the scope when it does not
 * exist, adds and saves the relation, and returns its data. SaveDetails writes the four detail
 * values back, turning SMACMStatus into a lock status and a visibility pair, which Load later
 * turns back into an access status.
 */
using System;
using System.Linq;
using CYVIVEX.Content.ACM;
using CYVIVEX.Kernel;
using CYVIVEX.Kernel.Service.Security;
using CYVIVEX.Kernel.LDA;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Models.ACM;
using CYVIVEX.SmartModelling.Common.Models.Enum;
using CYVIVEX.SmartModelling.Common.Models.Interface;
using CYVIVEX.SmartModelling.Common.Models.Proxy;
using CYVIVEX.Kernel.Content.External;
using CYVIVEX.Kernel.Service;
using CYVIVEX.Kernel.Content;
using CYVIVEX.Kernel.Content.Service;
using CYVIVEX.Kernel.SearchEngine;

namespace CYVIVEX.SmartModelling.Common.Provider
{
    public class ScopedMetaPropertySmartModelProvider : IndividualSmartModelProvider<SMScopedMetaProperty, RelationData>
    {
        protected override RelationData Find(CYVIVEXEnvironment environment, SMScopedMetaProperty sm)
        {
            var metaClassScopeSM = sm.MetaClassScope?.SMObject;
            // The scope is looked up by the scope model's UBIKID and name and by the scoped meta
            // class's name; each can be null when the corresponding model is absent.
            var metaClassScope = FindMetaClassScope(environment, sm.MetaClassScope?.UBIKID, sm.MetaClassScope?.Name, metaClassScopeSM?.Name);

            if(metaClassScope == null) return null;

            // The property is matched by name only, among the scope's meta properties. This
            // expects sm.SMObject to be set, and when no name matches, mp is null.
            var mp = metaClassScope.MetaProperties().ToList().Find(i => i.Name == sm.SMObject.Name);

            Relationship scopeMetaProperty;
            environment.TryGetCustomizedSystemObject(SystemObjects.SCOPEMETAPROPERTY_RELATIONSHIP, out scopeMetaProperty);

            return metaClassScope.GetRelationDataObject(scopeMetaProperty, mp);
        }

        /// <summary>
        /// Returns null when the scope cannot be found; in that case no models are built.
        /// </summary>
        protected override SMScopedMetaProperty Load(CYVIVEXEnvironment environment, SMScopedMetaProperty descriptor, RelationData instance)
        {
            SMScopedMetaProperty res = null;

            var metaClassScopeSM = descriptor.MetaClassScope?.SMObject;
            var metaClassScope = FindMetaClassScope(environment, descriptor.MetaClassScope?.UBIKID, descriptor.MetaClassScope?.Name, metaClassScopeSM?.Name);

            if (metaClassScope != null)
            {
                // When the descriptor carries no meta class model, one is built from the scope's
                // target class, so the scoped class model gets its class whenever the scope has
                // one.
                if (metaClassScopeSM == null && metaClassScope.TargetMetaClass != null)
                {
                    metaClassScopeSM = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(metaClassScope.TargetMetaClass);
                }

                var smMetaClassScope = CommonAccess.SmartModelFactory.CreateScopedMetaClassSmartModel(metaClassScope, metaClassScopeSM);

                // The relation's child must be a MetaProperty, because any other type makes this
                // cast throw.
                var smMetaProperty = CommonAccess.SmartModelFactory.CreateMetaPropertySmartModel((MetaProperty)instance.Child);
                res = CommonAccess.SmartModelFactory.CreateScopedMetaPropertySmartModel(instance, smMetaProperty, smMetaClassScope);

                LoadScopedMetaPropertyDetails(instance, res);
            }

            return res;
        }

        protected void LoadScopedMetaPropertyDetails(RelationData instance, SMScopedMetaProperty smp)
        {
            // A missing value becomes 0. A stored value is unboxed directly, so it must be a boxed
            // int, or the cast throws.
            smp.Priority = (int)(ReadSystemPropertyValue(instance, SystemStrings.CYVIVEX_Propriete_Priorite) ?? 0);
            smp.OrderID = (int)(ReadSystemPropertyValue(instance, SystemStrings.PropertiesObject_OrderID) ?? 0);
            LockStatus status = (LockStatus)(ReadSystemPropertyValue(instance, SystemStrings.LOCKSTATUS_ATTRIBUTE) ?? (LockStatus)0);
            CYVIVEX.Content.ACM.ACMVisibility visibility = (CYVIVEX.Content.ACM.ACMVisibility)(ReadSystemPropertyValue(instance, SystemStrings.CYVIVEX_ACM_VISIBILITY) ?? (CYVIVEX.Content.ACM.ACMVisibility)0);
            CYVIVEX.SmartModelling.Common.Models.Enum.ACMVisibility result;

            // Mapping: VISIBLE with LOCKWRITESTATUS gives WRITABLE, VISIBLE with any other lock
            // gives VISIBLE, and any other visibility, including the default 0, gives HIDDEN.
            if (visibility == CYVIVEX.Content.ACM.ACMVisibility.VISIBLE)
            {
                if (status == LockStatus.LOCKWRITESTATUS)
                {
                    result = CYVIVEX.SmartModelling.Common.Models.Enum.ACMVisibility.WRITABLE;
                }
                else
                {
                    result = CYVIVEX.SmartModelling.Common.Models.Enum.ACMVisibility.VISIBLE;
                }
            }
            else
            {
                result = CYVIVEX.SmartModelling.Common.Models.Enum.ACMVisibility.HIDDEN;
            }

            smp.ACMStatus = result.GetSMACMStatus();
        }

        protected override RelationData Create(CYVIVEXEnvironment environment, SMScopedMetaProperty sm)
        {
            // A model without a property, without an access status, or with NOTSLESSAMETA creates
            // nothing, and null is returned.
            if (sm.SMObject != null && sm.ACMStatus != null && sm.ACMStatus != SMACMStatus.NOTSLESSAMETA)
            {
                Relationship scopeMetaProperty;
                environment.TryGetCustomizedSystemObject(SystemObjects.SCOPEMETAPROPERTY_RELATIONSHIP, out scopeMetaProperty);

                // Unlike Find, this dereferences MetaClassScope without a null check, so a scoped
                // property must carry its scope here.
                var metaClassSM = sm.MetaClassScope.SMObject;

                var metaClassScope = FindMetaClassScope(environment, sm.MetaClassScope.UBIKID, sm.MetaClassScope.Name, metaClassSM?.Name);
                // When the scope is missing, its meta class is looked up only if a class model
                // exists; otherwise the scope is created with a null class.
                if (metaClassScope == null)
                {
                    MetaClass mc = null;
                    if (metaClassSM != null)
                    {
                        mc = FindMetaClass(environment, metaClassSM.UBIKID, metaClassSM.Name, metaClassSM.IsSystemObject);
                    }

                    metaClassScope = CreateMetaClassScope(environment, sm.MetaClassScope.UBIKID, sm.MetaClassScope.Name, sm.MetaClassScope.Namespace, mc);
                }

                var mp = FindMetaProperty(environment, sm.SMObject.UBIKID, sm.SMObject.Name);

                // The relation is added and the scope saved before GetRelationDataObject reads
                // back the relation that was just added.
                metaClassScope.AddRelation(scopeMetaProperty, mp);
                metaClassScope.Save();

                return metaClassScope.GetRelationDataObject(scopeMetaProperty, mp);
            }
            else
            {
                return null;
            }
        }

        protected override void SaveDetails(CYVIVEXEnvironment environment, RelationData instance, SMScopedMetaProperty smartModel)
        {
            base.SaveDetails(environment, instance, smartModel);
            LockStatus status = LockStatus.LOCKNOSTATUS;
            CYVIVEX.Content.ACM.ACMVisibility visibility = CYVIVEX.Content.ACM.ACMVisibility.VISIBLE;
            // Mapping: null leaves the property visible and unlocked, READWRITE adds
            // LOCKWRITESTATUS, READONLY stays visible and unlocked, and any other status hides it.
            // For example, READWRITE is written as lock status LOCKWRITESTATUS with visibility
            // VISIBLE, which Load reads back as WRITABLE.
            if (smartModel.ACMStatus != null)
            {
                if (smartModel.ACMStatus == SMACMStatus.READWRITE)
                {
                    status = LockStatus.LOCKWRITESTATUS;
                }
                else if (smartModel.ACMStatus != SMACMStatus.READONLY)
                {
                    visibility = CYVIVEX.Content.ACM.ACMVisibility.HIDDEN;
                }
            }

            WriteSystemPropertyValue(instance, SystemStrings.CYVIVEX_Propriete_Priorite, smartModel.Priority);
            WriteSystemPropertyValue(instance, SystemStrings.PropertiesObject_OrderID, smartModel.OrderID);
            // Both enums are stored as their int values, which is what the unboxing in
            // LoadScopedMetaPropertyDetails expects.
            WriteSystemPropertyValue(instance, SystemStrings.LOCKSTATUS_ATTRIBUTE, (int)status);
            WriteSystemPropertyValue(instance, SystemStrings.CYVIVEX_ACM_VISIBILITY, (int)visibility);
        }

        /// <summary>
        /// Left empty, so saving a scoped meta property persists no dependent objects through this
        /// provider.
        /// </summary>
        protected override void SaveDependencies(CYVIVEXEnvironment environment, SMScopedMetaProperty smartModel, RelationData instance)
        {
        }
    }
}
