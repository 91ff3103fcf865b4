/*
 * Converts between MetaProxy kernel objects and SMMetaProxy smart models through the base
 * provider's Find, Load, Create and SaveDependencies hooks. Load builds the model with its target
 * meta class, adds a shallow parent model when the inheritance is itself a MetaProxy, and adds one
 * property model for each import entry that has relation data on this proxy. SaveDependencies
 * writes the target type, the external key and the parent, creating and saving a missing parent
 * proxy first. It then reconciles the property relations against the model by name.
 */
using System;
using System.Collections.Generic;
using CYVIVEX.Interface;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.SmartModels.Models.Proxy;

namespace CYVIVEX.SmartModelling.Common.Provider
{
    public class MetaProxySmartModelProvider : IndividualSmartModelProvider<SMMetaProxy, MetaProxy>
    {
        protected override MetaProxy Find(CYVIVEXEnvironment environment, SMMetaProxy sm)
        {
            // Proxies are identified by UBIKID and name only; the target class plays no part in
            // the lookup.
            return this.FindMetaProxy(environment, sm.UBIKID, sm.Name);
        }

        protected override SMMetaProxy Load(CYVIVEXEnvironment environment, SMMetaProxy descriptor, MetaProxy instance)
        {
            // Stays null when the instance has no TargetType, so the proxy model is created with a
            // null target class.
            SMMetaClass targetMetaClass = null;
            MetaClass targetType = instance.TargetType;
            if (targetType != null)
            {
                targetMetaClass = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(targetType, null);
            }
            SMMetaProxy result = CommonAccess.SmartModelFactory.CreateMetaProxySmartModel(instance, targetMetaClass);

            // Only a MetaProxy parent yields a Parent model; a plain MetaClass parent is ignored
            // here. The parent model carries just its own target class and no proxy properties.
            if (instance.Inheritance is MetaProxy)
            {
                MetaProxy parent = (MetaProxy)instance.Inheritance;
                SMMetaClass parentTargetMetaClass = null;
                if (parent.TargetType != null)
                {
                    parentTargetMetaClass = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(parent.TargetType, null);
                }
                SMMetaProxy par_result = CommonAccess.SmartModelFactory.CreateMetaProxySmartModel(parent, parentTargetMetaClass);
                result.Parent = par_result;
            }

            this.LoadMetaProxyProperties(environment, result, instance);

            return result;
        }

        protected void LoadMetaProxyProperties(CYVIVEXEnvironment environment, SMMetaProxy result, MetaProxy instance)
        {
            List<ProxyPropertyImportInformation> info = instance.FullProxyImportInformation(true);
            Relationship relation = null;
            environment.TryGetCustomizedSystemObject<Relationship>(SystemObjects.RELPROPERTIES, out relation);

            foreach (ProxyPropertyImportInformation proxyInfo in info)
            {
                MetaProperty targetProp = proxyInfo.MetaProperty;
                // The relation object may still be null if the customized system object was not
                // found, and it is passed on as is.
                RelationData rd = instance.GetRelationDataObject(relation, targetProp);

                // Import entries without relation data on this proxy are skipped, so the model
                // lists only properties actually attached to it.
                if (rd != null)
                {
                    SMMetaProxyProperty proxyProp = CommonAccess.SmartModelFactory.CreateMetaProxyPropertySmartModel(proxyInfo, rd, result);
                    result.MetaProxyProperties.Add(proxyProp);
                }
            }
        }

        protected override MetaProxy Create(CYVIVEXEnvironment environment, SMMetaProxy sm)
        {
            MetaClass targetMC = null;
            if (sm.TargetMetaClass != null)
            {
                // The target class is only looked up here, never created; if it is not found, the
                // proxy is created with a null target.
                targetMC = this.FindMetaClass(environment, sm.TargetMetaClass.UBIKID, sm.TargetMetaClass.Name, sm.TargetMetaClass.IsSystemObject);
            }

            return CreateMetaProxy(environment, sm.UBIKID, sm.Name, sm.Namespace, targetMC);
        }

        protected override void SaveDependencies(CYVIVEXEnvironment environment, SMMetaProxy smartModel, MetaProxy instance)
        {
            SMMetaClass scTargetType = smartModel.TargetMetaClass;
            MetaClass targetType = null;
            if (scTargetType != null)
            {
                targetType = this.FindMetaClass(environment, scTargetType.UBIKID, scTargetType.Name, scTargetType.IsSystemObject);
            }
            // Assigned even when null, so a model without a target class clears any target already
            // set on the instance.
            instance.TargetType = targetType;
            instance.ExternalKey = smartModel.ExternalID;

            // With no Parent in the model, the instance's existing Inheritance is left untouched.
            if (smartModel.Parent != null)
            {
                MetaClass parent = FindMetaProxy(environment, smartModel.Parent.UBIKID, smartModel.Parent.Name);
                if (parent == null)
                {
                    // A missing parent proxy is created without a target type and saved at once,
                    // so that it exists before it is set as the Inheritance.
                    parent = CreateMetaProxy(environment, smartModel.Parent.UBIKID, smartModel.Parent.Name, smartModel.Parent.Namespace, null);
                    parent.Save();
                }
                if (parent != null)
                {
                    instance.Inheritance = parent;
                }
            }

            this.SaveMetaProxyProperties(environment, smartModel, instance);
        }

        protected void SaveMetaProxyProperties(CYVIVEXEnvironment environment, SMMetaProxy smartModel, MetaProxy instance)
        {
            Relationship RelProperties = environment.GetSystemRelation(SystemObjects.RELPROPERTIES);

            // Copy list of current marked properties
            SMCollection<SMMetaProxyProperty> markedProps = new SMCollection<SMMetaProxyProperty>(smartModel.MetaProxyProperties, true);

            // Iterate over all properties that exist currently in memory / on server
            List<RelationalObject> relations = instance.RelatesTo(RelProperties);
            foreach (RelationalObject mp in relations)
            {
                // Search for stored meta property in smart model
                SMMetaProxyProperty newProp = markedProps.Find(item => mp.Name.Equals(item.Name));
                // It exists, so don't delete anything
                if (newProp != null)
                {
                    // Removing the match means a second relation with the same name finds nothing
                    // and is unlinked.
                    markedProps.Remove(newProp);
                }
                else
                {
                    // Don't exist anymore, so delete it
                    instance.RemoveRelation(RelProperties, mp);
                    // The property counts as isolated only if no object other than this instance
                    // still relates to it through the properties relation. Comparing UIDs keeps
                    // this instance from counting, whether or not it is still listed after the
                    // removal above.
                    bool isolated = true;
                    CYVIVEXClassList<RelationalObject> attachedTo = mp.RelatesFrom(RelProperties);
                    foreach (RelationalObject attachedObject in attachedTo)
                    {
                        if (!attachedObject.UID.Equals(instance.UID))
                            isolated = false;
                    }

                    if (isolated)
                    {
                        // A property shared with another object survives. Save is called after
                        // Delete to persist the deletion.
                        mp.Delete();
                        mp.Save();
                    }
                }
            }
        }
    }
}
