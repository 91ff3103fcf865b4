/*
 * Maps a kernel MetaClass to an SMClassification and writes one back. Load builds the model with
 * its parent, its derived classes and its meta-property links, each link taken from the relation
 * data of the metaclass-to-metaproperties relationship. SaveDetails sets the inheritance, creating
 * a missing non-system parent first. SaveMetaProperties reconciles the linked meta properties by
 * name, adding or creating the missing ones. It also copies the change-log flag and order id onto
 * each link's relation data.
 */
using System;
using System.Collections.Generic;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Provider
{
    public class ClassificationSmartModelProvider : IndividualSmartModelProvider<SMClassification, MetaClass>
    {
        protected override MetaClass Find(CYVIVEXEnvironment environment, SMClassification sm)
        {
            return FindClassification(environment, sm.UBIKID, sm.Name, null);
        }

        protected override SMClassification Load(CYVIVEXEnvironment environment, SMClassification descriptor, MetaClass instance)
        {
            SMClassification parentSM = null;
            // A parent model is built only when the kernel class inherits from another one. A root
            // class gets a null parent.
            MetaClass parentKernel = instance.Inheritance;
            if (parentKernel != null)
                parentSM = CommonAccess.SmartModelFactory.CreateClassificationSmartModel(parentKernel);

            SMClassification result = CommonAccess.SmartModelFactory.CreateClassificationSmartModel(instance, parentSM);
            
            // Derived classes are loaded with result as their parent, so each derived model points
            // back at this classification.
            LoadDerivates(instance, result);

            Relationship mpRel = null;
            environment.TryGetCustomizedSystemObject(SystemObjects.RELATIONSHIP_METACLASS2METAPROPERTIES, out mpRel);

            LoadMetaProperties(mpRel, instance, result);

            return result;
        }

        protected void LoadDerivates(MetaClass instance, SMClassification result)
        {
            result.Derivates.Clear();
            foreach (MetaClass derivate in instance.Derivates())
            {
                SMClassification smderivate = CommonAccess.SmartModelFactory.CreateClassificationSmartModel(derivate, result);
                result.Derivates.Add(smderivate);
            }
        }

        protected void LoadMetaProperties(Relationship mpRel, MetaClass instance, SMClassification result)
        {
            result.MetaProperties.Clear();
            foreach (MetaProperty mp in instance.MetaProperties)
            {
                // The relation data of this metaclass/meta-property pair goes into the link model.
                RelationData mpData = instance.GetRelationDataObject(mpRel, mp);
                SMMetaProperty smMetaProperty = CommonAccess.SmartModelFactory.CreateMetaPropertySmartModel(mp);
                SMMetaClass2MetaProperty sm = CommonAccess.SmartModelFactory.CreateMetaClass2MetaPropertySmartModel(mpData, result, smMetaProperty);
                // Each loaded link is flagged as carrying its extended details.
                sm.AreExtendedDetailsSpecified = true;
                // A link is added only if the list does not already contain it, which prevents
                // duplicates. Its MetaClass back-reference is set to result either way.
                if (!result.MetaProperties.Contains(sm))
                    result.MetaProperties.Add(sm);

                sm.MetaClass = result;
            }
        }

        protected override MetaClass Create(CYVIVEXEnvironment environment, SMClassification sm)
        {
            // The last argument is true exactly when the model has no parent.
            return CreateClassification(environment, sm.UBIKID, sm.Name, sm.Namespace, sm.Parent == null);
        }
        protected override void SaveDependencies(CYVIVEXEnvironment environment, SMClassification smartModel, MetaClass instance)
        {
            SaveMetaProperties(environment, smartModel, instance);            
        }

        protected override void SaveDetails(CYVIVEXEnvironment environment, MetaClass instance, SMClassification smartModel)
        {
            // The base details are saved first. The parent and class type are then applied on top.
            base.SaveDetails(environment, instance, smartModel);

            SMMetaClass parent = smartModel.Parent;
            if (parent != null)
            {
                // The parent's IsSystemObject flag is passed to the lookup.
                MetaClass mcparent = FindClassification(environment, parent.UBIKID, parent.Name, parent.IsSystemObject);
                // A missing parent is created and saved at once only if it is not a system object,
                // so it exists before it becomes the inheritance. A system parent that is not
                // found leaves Inheritance unchanged.
                if ((mcparent == null) && !parent.IsSystemObject)
                {
                    mcparent = CreateClassification(environment, parent.UBIKID, parent.Name, parent.Namespace, false);
                    mcparent.Save();
                }

                
                if (mcparent != null)
                {
                    instance.Inheritance = mcparent;
                }
            }

            // This runs whether or not there is a parent, so every saved classification ends up
            // Predefined.
            instance.ClassType = MetaClassTypes.Predefined;
        }

        protected void SaveMetaProperties(CYVIVEXEnvironment environment, SMMetaClass smartModel, MetaClass instance)
        {
            MetaClass metaPropertyMC;
            environment.TryGetCustomizedSystemObject(SystemObjects.CLASS_METAPROPERTY, out metaPropertyMC);

            Relationship mpRel = null;
            environment.TryGetCustomizedSystemObject(SystemObjects.RELATIONSHIP_METACLASS2METAPROPERTIES, out mpRel);

            // This is a working copy of the model's links. Matched kernel meta properties are
            // removed from it, leaving only those to add.
            SMCollection<SMMetaClass2MetaProperty> smpList = new SMCollection<SMMetaClass2MetaProperty>(smartModel.MetaProperties,true);
            foreach (MetaProperty mp in instance.MetaProperties)
            {
                RelationData mpData = instance.GetRelationDataObject(mpRel, mp);

                // Kernel and model are matched by meta-property name.
                SMMetaClass2MetaProperty sm = smpList.Find(item => mp.Name.Equals(item.MetaProperty.Name));
                if (sm == null)
                {
                    // A kernel meta property with no model counterpart is detached from the class.
                    instance.RemoveMetaProperty(mp);
                }
                else
                {
                    smpList.Remove(sm);
                }
                // The change-log flag and order id are written only for matched properties that
                // have relation data.
                if (sm != null && mpData != null)
                    mpData.TrySetValue<bool>(SystemStrings.CHANGELOGACTIVE, sm.ChangeLogActive);
                if (sm != null && mpData != null)
                    mpData.TrySetValue<int>(SystemStrings.ORDERID, sm.OrderID);                                            
            }

            // Add other attributes            
            foreach (SMMetaClass2MetaProperty sm in smpList)
            {
                // An existing meta property is looked up by UBIKID and name. If none is found, a
                // new one is created on the class and saved.
                MetaProperty mp = FindMetaProperty(environment, sm.MetaProperty.UBIKID, sm.MetaProperty.Name);
                if (mp != null)
                {
                    instance.AddMetaProperty(mp);
                }
                else
                {
                   mp = AddNewMetaPropertyToMetaClass(environment, sm.MetaProperty, instance);
                   mp.Save();
                }

                RelationData mpData = instance.GetRelationDataObject(mpRel, mp);
                if (mpData != null)
                    mpData.TrySetValue<bool>(SystemStrings.CHANGELOGACTIVE, sm.ChangeLogActive);
                if (mpData != null)
                    mpData.TrySetValue<int>(SystemStrings.ORDERID, sm.OrderID);


                // The old id is kept in PreviousUBIKID. The link's id becomes the relation data
                // UID, or a fresh Guid when there is no relation data.
                sm.PreviousUBIKID = sm.UBIKID;
                sm.UBIKID = mpData != null ? mpData.UID : Guid.NewGuid();
            }
        }
    }
}
