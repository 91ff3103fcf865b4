/*
 * Maps one proxy property link, the RelationData joining a MetaProxy to a MetaProxyProperty under
 * the ProxyProperties_MetaProxy system relation, to and from an SMMetaProxyProperty model. Find
 * resolves the link by walking up the proxy's inheritance chain. Create finds or creates the
 * proxy, the property and the link. SaveDetails writes the update mode, the linked meta property,
 * the data type, the reference target, the external key and the primary-key flag onto the link and
 * its child property. Default properties and international descriptions are redirected from the
 * link to the child MetaProxyProperty.
 */
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using CYVIVEX.SmartModelling.Common.Models.Modeler;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.Kernel;
using CYVIVEX.Compiler;
using CYVIVEX.Interface;
using CYVIVEX.SmartModelling.Common.SmartModels.Models.Proxy;
namespace CYVIVEX.SmartModelling.Common.Provider
{
    public class MetaProxyPropertySmartModelProvider : IndividualSmartModelProvider<SMMetaProxyProperty, RelationData>
    {
        protected override RelationData Find(CYVIVEXEnvironment environment, SMMetaProxyProperty sm)
        {
            Relationship proxyPropertiesRelation = null;
            proxyPropertiesRelation = environment.GetSystemRelation(SystemObjects.OID_ProxyProperties_MetaProxy);
            // The property is looked up by name only, not by the proxy it belongs to.
            MetaProxyProperty mpp = FindMetaProxyProperty(environment, sm.Name);
            RelationData rd = null;
            MetaProxy proxy = FindMetaProxy(environment, sm.MetaProxy.UBIKID, sm.MetaProxy.Name);
            // The walk climbs Inheritance until a proxy has a link to mpp, so a property defined
            // on a base proxy is found from a derived one. It returns null when no proxy in the
            // chain has the link.
            while (proxy != null)
            {
                rd = proxy.GetRelationDataObject(proxyPropertiesRelation, mpp);
                if (rd != null)
                    break;
                proxy = proxy.Inheritance as MetaProxy;
            }
            return rd;
        }
        protected override SMMetaProxyProperty Load(CYVIVEXEnvironment environment, SMMetaProxyProperty descriptor, RelationData instance)
        {
            SMMetaProxyProperty result = null;
            // A link without an owner yields a null model.
            if(instance.Owner != null)
            {
                MetaProxy owner = (MetaProxy)instance.Owner;
                SMMetaClass target = null;
                if(owner.TargetType != null)
                {
                    target = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(owner.TargetType, null);
                }
                SMMetaProxy metaProxy = CommonAccess.SmartModelFactory.CreateMetaProxySmartModel(owner, target);
                // The import information entry is matched to this link through the UID of its
                // child property; filtered is null when no entry matches.
                List<ProxyPropertyImportInformation> information = owner.FullProxyImportInformation(true);
                ProxyPropertyImportInformation filtered = information.Find(i => i.MetaProperty.UID == instance.Child.UID);

                result = CommonAccess.SmartModelFactory.CreateMetaProxyPropertySmartModel(filtered, instance, metaProxy);
            }
            return result;
        }
        protected override void LoadDefaultProperties(CYVIVEXEnvironment environment, BaseClass instance, SMObject result)
        {
            // Default properties are read from the child proxy property, not from the relation
            // data.
            RelationData rd = (RelationData)instance;
            MetaProxyProperty property = (MetaProxyProperty)rd.Child;
            base.LoadDefaultProperties(environment, property, result);
        }
        protected override RelationData Create(CYVIVEXEnvironment environment, SMMetaProxyProperty sm)
        {
            RelationData rd = null;
            Relationship proxyPropertiesRelation = null;
            proxyPropertiesRelation = environment.GetSystemRelation(SystemObjects.OID_ProxyProperties_MetaProxy);
            // The target class is optional, and metaClass stays null when the model's proxy has no
            // target class.
            SMMetaClass clazz = sm.MetaProxy?.TargetMetaClass;
            MetaClass metaClass = null;
            if (clazz != null)
            {
                metaClass = FindMetaClass(environment, clazz.UBIKID, clazz.Name, clazz.IsSystemObject);
            }
            // sm.MetaProxy must be non-null here. A proxy that is not found is created and saved
            // so the link can be attached to it.
            MetaProxy mp = FindMetaProxy(environment, sm.MetaProxy.UBIKID, sm.MetaProxy.Name);
            if (mp == null)
            {
                mp = CreateMetaProxy(environment, sm.MetaProxy.UBIKID, sm.MetaProxy.Name, sm.MetaProxy.Namespace, metaClass);
                mp.Save();
            }
            // A missing property is created and saved, so it exists before it is linked.
            MetaProxyProperty mpp = FindMetaProxyProperty(environment, sm.Name);
            if (mpp == null)
            {
                mpp = CreateMetaProxyProperty(environment, sm);
                mpp.Save();
            }
            // The link is added only when it does not exist yet, then read back to get its
            // relation data.
            rd = mp.GetRelationDataObject(proxyPropertiesRelation, mpp);
            if (rd == null)
            {
                mp.AddRelation(proxyPropertiesRelation, mpp);
                rd = mp.GetRelationDataObject(proxyPropertiesRelation, mpp);
            }
            return rd;
        }
        protected MetaProxyProperty CreateMetaProxyProperty(CYVIVEXEnvironment environment, SMMetaProxyProperty sm)
        {
            MetaClass proxyPropertyMC = null;
            environment.TryGetCustomizedSystemObject(SystemObjects.OID_ProxyProperty, out proxyPropertyMC);
            // The created instance is cast to MetaProxyProperty; the data type is copied only when
            // the model gives a non-null value.
            MetaProxyProperty mpp = (MetaProxyProperty)proxyPropertyMC.CreateNewInstance();
            mpp.Name = sm.Name;
            if(sm.DataType != null && sm.DataType.CYVIVEXValue != null)
            {
                mpp.PropertyType = sm.DataType.CYVIVEXValue;
            }
            return mpp;
        }
        protected MetaProxyProperty FindMetaProxyProperty(CYVIVEXEnvironment environment, string name)
        {
            MetaClass proxyPropertyMC = null;
            MetaProxyProperty result = null;
            environment.TryGetCustomizedSystemObject(SystemObjects.OID_ProxyProperty, out proxyPropertyMC);
            if(proxyPropertyMC != null)
            {
                // The first instance matching the name is returned; null when the proxy property
                // class cannot be resolved or there is no match.
                result = (MetaProxyProperty)proxyPropertyMC.AllInstances(name).FirstOrDefault();
            }   
            return result;
        }
        protected override void SaveDetails(CYVIVEXEnvironment environment, RelationData instance, SMMetaProxyProperty smartModel)
        {
            base.SaveDetails(environment, instance, smartModel);
            // Export with Import gives ImportExport, Export alone gives Export, Import alone gives
            // Import, and neither leaves -1.
            ProxyUpdateModes updateMode = (ProxyUpdateModes)(-1);
            if(smartModel.Export)
            {
                if(smartModel.Import)
                {
                    updateMode = ProxyUpdateModes.ImportExport;
                }
                else
                {
                    updateMode = ProxyUpdateModes.Export;
                }
            }
            else if(smartModel.Import)
            {
                updateMode = ProxyUpdateModes.Import;
            }
            MetaClass clazz = null;
            SMMetaClass entityClass = smartModel.MetaProxy?.TargetMetaClass;
            if (entityClass != null)
            {
                clazz = FindMetaClass(environment, entityClass.UBIKID, entityClass.Name, entityClass.IsSystemObject);
            }
            string externalProperty = smartModel.ExternalPropertyID;
            bool isPrim = smartModel.IsExternalPrimaryKey;
            MetaProperty mp = null;
            // The meta property is looked up on the proxy's target class by CYVIVEXPropertyName
            // and stored as the link's Value object.
            if (clazz != null && smartModel.CYVIVEXPropertyName != null)
            {
                mp = clazz.GetMetaProperty(smartModel.CYVIVEXPropertyName);
            }
            if (mp != null)
            {
                instance.SetLinkedObject(SystemStrings.Value, mp);
            }
            MetaProxyProperty target = instance.Child as MetaProxyProperty;
            if (target != null)
            {
                if(smartModel.DataType != null && smartModel.DataType.CYVIVEXValue != null)
                {
                    target.PropertyType = smartModel.DataType.CYVIVEXValue;
                }
                // For a reference property, a reference to the target proxy is found by the
                // proxy's UID and name; it is created when missing, otherwise retargeted and
                // saved, and then set on the property.
                if(smartModel.IsReferenceProperty && smartModel.ReferenceTargetMetaProxy != null)
                {
                    MetaProxy metaProxy = FindMetaProxy(environment, smartModel.ReferenceTargetMetaProxy.UBIKID, smartModel.ReferenceTargetMetaProxy.Name);
                    if(metaProxy != null)
                    {
                        Reference referenceInstance = FindReference(environment, metaProxy.UID, metaProxy.Name);
                        if (referenceInstance == null)
                        {
                            referenceInstance = CreateReference(environment, metaProxy, smartModel.Namespace);
                        }
                        else
                        {
                            referenceInstance.TargetMetaClass = metaProxy;
                            referenceInstance.Save();
                        }
                        if (referenceInstance != null)
                        {
                            target.MetaReference = referenceInstance;
                        }
                    }
                }
                if (mp != null)
                {
                    // Without an explicit data type, the type comes from the linked meta property,
                    // with language strings mapped to plain text.
                    if (smartModel.DataType == null)
                    {
                        if (mp.PropertyType == PropertyTypes.ptLanguageString)
                            target.PropertyType = PropertyTypes.ptText;
                        else
                            target.PropertyType = mp.PropertyType;
                    }
                    target.TrySetValue<bool>(SystemStrings.OID_MetaProperty_MultilanguageProperty, mp.MultiLanguage);
                }
                target.ExternalKey = externalProperty;
                target.Save();

            }
            // The primary-key flag is written under the identifier looked up for PerformUpdate; if
            // that lookup fails, id stays null.
            string id = null;
            environment.TryGetSystemString(SystemStrings.OID_PropertyPerformUpdate, out id);
            instance.TrySetValue<bool>(id, isPrim);
            // The update mode is stored as its integer value on the link.
            WriteSystemPropertyValue(instance, SystemStrings.OID_ProxyUpdateModes, (int)updateMode);
        }
        protected override void SaveInternationalDescriptions(CYVIVEXEnvironment environment, SMObject smartModel, BaseClass instance)
        {
            // International descriptions are saved on the child property, which is saved
            // afterwards.
            RelationData rd = (RelationData)instance;
            MetaProxyProperty mpp = (MetaProxyProperty)rd?.Child;
            base.SaveInternationalDescriptions(environment, smartModel, mpp);
            mpp.Save();
        }
        protected override void SaveDefaultProperties(BaseClass instance, SMObject smartModel)
        {
            RelationData rd = (RelationData)instance;
            MetaProxyProperty mpp = (MetaProxyProperty)rd?.Child;
            // A link whose child is not a MetaProxyProperty is skipped, so nothing is written or
            // saved.
            if (mpp != null)
            {
                base.SaveDefaultProperties(mpp, smartModel);
                mpp.Save();
            }
        }
        protected override void SaveDependencies(CYVIVEXEnvironment environment, SMMetaProxyProperty smartModel, RelationData instance)
        {

        }
    }
}
