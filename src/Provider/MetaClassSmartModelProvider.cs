/*
 * Converts between a stored MetaClass and its SMMetaClass smart model in both directions. Load
 * builds the model from the class: one parent level from Inheritance, then own meta properties,
 * classifications, class code, proxy and relations. The Types_Properties relationship is fetched
 * from the environment and used to read the relation data that links a class to each of its meta
 * properties. On save, Create makes the class, SaveDetails sets up inheritance before the base
 * details, and SaveDependencies reconciles stored meta properties and classifications against the
 * model by name before writing code. DeleteDependencies removes the class's instances and detaches
 * its meta properties.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using CYVIVEX.SmartModelling.Common.Models.Modeler;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.Kernel;
using CYVIVEX.Compiler;
using CYVIVEX.Interface;
using CYVIVEX.SmartModelling.Common.SmartModels.Models.Proxy;
using CYVIVEX.SmartModelling.Common.Models.Enum;
namespace CYVIVEX.SmartModelling.Common.Provider
{
    public class MetaClassSmartModelProvider : IndividualSmartModelProvider<SMMetaClass, MetaClass>
    {
        protected override MetaClass Find(CYVIVEXEnvironment environment, SMMetaClass sm)
        {
            // The lookup uses the model's UBIKID, name and system-object flag through the
            // inherited FindMetaClass.
            return FindMetaClass(environment, sm.UBIKID, sm.Name, sm.IsSystemObject);
        }
        public override bool IsRelevant(SMObject model)
        {
            // SMClassification models are rejected even when the base check accepts them, so this
            // provider never handles them.
            return base.IsRelevant(model) && !(model is SMClassification);
        }
        protected override void DeleteDependencies(CYVIVEXEnvironment environment,SMMetaClass model,MetaClass instance)
        {
            // Base dependencies are removed first; then each instance of the class is deleted and
            // saved one by one, before the meta properties are detached below.
            base.DeleteDependencies(environment, model, instance);
            var instances = instance.Instances();
            foreach (var i in instances)
            {
                i.Delete();
                i.Save();
            }
            Relationship rel = null;
            environment.TryGetCustomizedSystemObject<Relationship>(SystemObjects.OID_Types_Properties, out rel);
            // Every meta property currently attached to the class is detached, so the class no
            // longer lists any properties.
            var mps = instance.MetaProperties;
            foreach (var mp in mps)
            {
                instance.RemoveMetaProperty(mp);
            }
        }
        protected override SMMetaClass Load(CYVIVEXEnvironment environment, SMMetaClass descriptor, MetaClass instance)
        {
            // The parent model is built with a null parent of its own, so the loaded model carries
            // only one level of ancestry.
            SMMetaClass parent = null;
            MetaClass p = instance.Inheritance;
            if (p != null)
            {
                parent = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(p, null);
            }

            SMMetaClass result = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(instance, parent);
            Relationship mpRel = null;
            // If the relationship cannot be resolved, mpRel stays null and is still passed to both
            // property loaders.
            environment.TryGetCustomizedSystemObject<Relationship>(SystemObjects.OID_Types_Properties, out mpRel);
            LoadMetaProperties(mpRel, instance, result);
            LoadClassifications(mpRel, instance, result);
            LoadCode(instance, result);
            LoadProxy(environment, instance, result);
            LoadRelations(environment, instance, result);
            return result;
        }
        protected void LoadRelations(CYVIVEXEnvironment environment, MetaClass instance, SMMetaClass result)
        {
            // Clearing first means a reused model does not keep relations from an earlier load.
            result.Relations.Clear();
            foreach (Relationship rel in instance.Relations)
            {
                // Relations lacking either target type are skipped; the related model is built
                // from the right-hand target only, and the Contains check drops duplicates.
                if (rel != null && rel.TargetTypeLeft != null && rel.TargetTypeRight != null)
                {
                    SMMetaClass dt = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(rel.TargetTypeRight, null);
                    SMRelation smRelation = CommonAccess.SmartModelFactory.CreateRelationSmartModel(rel, result, dt);

                    if (!result.Relations.Contains(smRelation))
                    {
                        result.Relations.Add(smRelation);
                    }
                }
            }
        }
        protected void LoadProxy(CYVIVEXEnvironment environment, MetaClass instance, SMMetaClass result)
        {
            SMMetaProxy mp = null;
            // When no proxy references the class, result.MetaProxy is not assigned here.
            CYVIVEX.Interface.MetaProxy proxy = FindMetaProxy(environment, instance);
            if (proxy != null)
            {
                mp = CommonAccess.SmartModelFactory.CreateMetaProxySmartModel(proxy, result);
                result.MetaProxy = mp;
            }
        }
        protected MetaProxy FindMetaProxy(CYVIVEXEnvironment environment, MetaClass targetMetaClass)
        {
            MetaClass metaProxyMC = null;
            environment.TryGetCustomizedSystemObject<MetaClass>(SystemObjects.OID_MetaProxyObject, out metaProxyMC);

            // Only objects of the MetaProxyObject class that reference the target class are
            // considered; the first one is cast to MetaProxy, and null is returned when there is
            // none.
            CYVIVEXClassList<BaseClass> referencingObjects = targetMetaClass.ReferencedByObjects(metaProxyMC);
            return (MetaProxy)referencingObjects.FirstOrDefault();
        }
        protected void LoadCode(MetaClass instance, SMMetaClass result)
        {
            // The class code is read through SmartModelerSnippetProvider and stored as-is on the
            // model.
            result.Code = SmartModelerSnippetProvider.GetClassCode(instance);
        }

        protected void LoadDerivates(MetaClass instance, SMMetaClass result)
        {
            // Derivates is cleared, then a model is created for each derived class with result as
            // its parent; the created models are not kept by this method.
            result.Derivates.Clear();
            List<MetaClass> derivates = instance.Derivates();
            foreach (MetaClass d in derivates)
            {
                CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(d, result);
            }
        }
        protected void LoadClassifications(Relationship mpRel, MetaClass instance, SMMetaClass result)
        {
            result.Classifications.Clear();
            List<MetaClass> classifications = instance.ClassificationInterfaces;
            foreach (MetaClass cl in classifications)
            {
                // A classification already in the list is skipped entirely, so its properties are
                // not loaded twice.
                SMClassification classification = CommonAccess.SmartModelFactory.CreateClassificationSmartModel(cl, null);
                if(!result.Classifications.Contains(classification))
                {
                    List<MetaProperty> classificationMetaProperties = cl.MetaProperties;
                    foreach (MetaProperty mp in classificationMetaProperties)
                    {
                        // Relation data comes from the classification class cl, not from instance,
                        // so order and flags reflect the classification's own links.
                        RelationData relationData = cl.GetRelationDataObject(mpRel, mp);
                        SMMetaProperty smMetaProperty = CommonAccess.SmartModelFactory.CreateMetaPropertySmartModel(mp);
                        SMMetaClass2MetaProperty smMetaClass2MetaProperty = CommonAccess.SmartModelFactory.CreateMetaClass2MetaPropertySmartModel(relationData, classification, smMetaProperty);
                        if(!classification.MetaProperties.Contains(smMetaClass2MetaProperty))
                        {
                            classification.MetaProperties.Add(smMetaClass2MetaProperty);
                        }
                        // The back-reference is set even when an equal link was already present in
                        // the list.
                        smMetaClass2MetaProperty.MetaClass = classification;
                    }
                    result.Classifications.Add(classification);
                }
            }
        }
        protected void LoadMetaProperties(Relationship mpRel, MetaClass instance, SMMetaClass result)
        {
            result.MetaProperties.Clear();
            List<MetaProperty> metaProperties = instance.MetaProperties;
            foreach (MetaProperty mp in metaProperties)
            {
                RelationData relationData = instance.GetRelationDataObject(mpRel, mp);
                SMMetaProperty smMetaProperty = CommonAccess.SmartModelFactory.CreateMetaPropertySmartModel(mp);
                SMMetaClass2MetaProperty smMetaClass2MetaProperty = CommonAccess.SmartModelFactory.CreateMetaClass2MetaPropertySmartModel(relationData, result, smMetaProperty);
                // Only the class's own properties are flagged as having extended details;
                // classification properties are not.
                smMetaClass2MetaProperty.AreExtendedDetailsSpecified = true;
                if(!result.MetaProperties.Contains(smMetaClass2MetaProperty))
                {
                    result.MetaProperties.Add(smMetaClass2MetaProperty);
                }
                smMetaClass2MetaProperty.MetaClass = result;
            }
        }
        protected override MetaClass Create(CYVIVEXEnvironment environment, SMMetaClass sm)
        {
            // The last argument is true exactly when the model has no parent.
            return CreateMetaClass(environment, sm.UBIKID, sm.Name, sm.Namespace, sm.Parent == null);
        }
        protected override void SaveDetails(CYVIVEXEnvironment environment, MetaClass instance, SMMetaClass smartModel)
        {
            // Inheritance is set up before the base details are written.
            CreateInheritanceRecursive(environment, smartModel, smartModel.Parent, instance);
            base.SaveDetails(environment, instance, smartModel);
        }
        protected override void SaveDependencies(CYVIVEXEnvironment environment, SMMetaClass smartModel, MetaClass instance)
        {
            // Meta properties are reconciled first, then classifications, then code; proxy and
            // relations follow.
            SaveMetaProperties(environment, smartModel, instance);
            SaveClassifications(environment, smartModel, instance);
            SaveCode(smartModel, instance);
            SaveProxy(environment, smartModel, instance);
            SaveRelations(environment, smartModel, instance);
        }
        protected void SaveProxy(CYVIVEXEnvironment environment, SMMetaClass model, MetaClass instance)
        {
        }
        protected void SaveCode(SMMetaClass smartModel, MetaClass instance)
        {
            // A null Code leaves the stored class code unchanged.
            if (smartModel.Code != null)
                SmartModelerSnippetProvider.SetClassCode(instance, smartModel.Code);
        }

        protected void SaveClassifications(CYVIVEXEnvironment environment, SMMetaClass smartModel, MetaClass instance)
        {
            MetaClass typeMetaClass;
            environment.TryGetCustomizedSystemObject<MetaClass>(SystemObjects.OID_Types, out typeMetaClass);

            // A working copy of the model's classifications is matched against the stored
            // interfaces by name. Matches are removed from the copy, stored interfaces with no
            // match are removed from the class, and what remains is added. Example: stored {A, B},
            // model {B, C}: A is removed, B is kept, C is added.
            var classifications = new SMCollection<SMClassification>(smartModel.Classifications, useSoftEqualsOnAddOrRemove: true);
            foreach (var iface in instance.ClassificationInterfaces)
            {
                var c = classifications.Find(item => iface.Name.Equals(item.Name));
                if (null != c)
                {
                    classifications.Remove(c);
                }
                else
                {
                    instance.RemoveClassification(iface);
                }
            }

            foreach (SMClassification c in classifications)
            {
                // Classifications that cannot be found by UBIKID or name are skipped, not created.
                var classificationMetaClass = FindClassification(environment, c.UBIKID, c.Name);
                if (classificationMetaClass != null)
                {
                    instance.AddClassification(classificationMetaClass);
                }
            }
        }
        protected void SaveRelations(CYVIVEXEnvironment environment, SMMetaClass smartModel, MetaClass instance)
        {
        }
        protected void SaveMetaProperties(CYVIVEXEnvironment environment, SMMetaClass smartModel, MetaClass instance)
        {
            MetaClass propertiesMetaClass;
            environment.TryGetCustomizedSystemObject<MetaClass>(SystemObjects.OID_Properties, out propertiesMetaClass);

            Relationship mpRel = null;
            environment.TryGetCustomizedSystemObject<Relationship>(SystemObjects.OID_Types_Properties, out mpRel);

            // This uses the same name-based reconciliation as classifications. Matched properties
            // get ChangeLogActive and OrderID written onto their link relation data. Stored
            // properties absent from the model are detached, and the leftovers in the copy are
            // attached below.
            var metaProperties = new SMCollection<SMMetaClass2MetaProperty>(smartModel.MetaProperties, useSoftEqualsOnAddOrRemove: true);
            foreach(var mp in instance.MetaProperties)
            {
                var rd = instance.GetRelationDataObject(mpRel, mp);
                var smP = metaProperties.Find(item => mp.Name.Equals(item.MetaProperty.Name));
                if(null != smP)
                {
                    metaProperties.Remove(smP);
                    if (rd == null)
                        continue;
                    rd.TrySetValue<bool>(SystemStrings.OID_MetaProperty_ChangeLogActive, smP.ChangeLogActive);
                    if (rd == null) continue;
                    rd.TrySetValue<int>(SystemStrings.OID_PropertyOrder, smP.OrderID);
                }
                else
                {
                    instance.RemoveMetaProperty(mp);
                }
            }

            foreach (var smP in metaProperties)
            {
                // An existing property is linked to the class; otherwise a new one is created
                // through AddNewMetaPropertyToMetaClass and saved.
                var mp = FindMetaProperty(environment, smP.MetaProperty.UBIKID, smP.MetaProperty.Name);
                if (mp == null)
                {
                    mp = AddNewMetaPropertyToMetaClass(environment, smP.MetaProperty, instance);
                    mp.Save();
                }
                else
                {
                    instance.AddMetaProperty(mp);
                }
                var rd = instance.GetRelationDataObject(mpRel, mp);
                if (rd != null)
                    rd.TrySetValue<bool>(SystemStrings.OID_MetaProperty_ChangeLogActive, smP.ChangeLogActive);
                if (rd != null)
                    rd.TrySetValue<int>(SystemStrings.OID_PropertyOrder, smP.OrderID);
                // The model's UBIKID becomes the UID of the class-to-property relation data, and
                // the old value is kept in PreviousUBIKID; without relation data, a fresh Guid is
                // used.
                smP.PreviousUBIKID = smP.UBIKID;
                smP.UBIKID = rd != null ? rd.UID : Guid.NewGuid();
            }
        }
    }
}
