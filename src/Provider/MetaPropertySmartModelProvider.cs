/*
 * Maps meta property smart models to stored MetaProperty objects by overriding the find, load,
 * create, save and delete hooks of its provider base, looking them up by UBIKID and name.
 * SaveDetails writes plain settings such as type, language flag, length, format and category.
 * SaveDependencies resolves links to other stored objects: the selective list, the unit item and a
 * referenced meta class, creating that meta class and its reference when absent. Deletion is
 * skipped while the property is still attached to a meta class.
 */
using System;
using System.Linq;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Provider
{
    public class MetaPropertySmartModelProvider : IndividualSmartModelProvider<SMMetaProperty, MetaProperty>
    {
        protected override MetaProperty Find(CYVIVEXEnvironment environment, SMMetaProperty sm)
        {
            return FindMetaProperty(environment, sm.UBIKID, sm.Name);
        }
        protected override SMMetaProperty Load(CYVIVEXEnvironment environment, SMMetaProperty descriptor, MetaProperty instance)
        {
            return CommonAccess.SmartModelFactory.CreateMetaPropertySmartModel(instance);
        }
        protected override MetaProperty Create(CYVIVEXEnvironment environment, SMMetaProperty sm)
        {
            return CreateNewMetaProperty(environment, sm);
        }
        protected override void SaveDetails(CYVIVEXEnvironment environment, MetaProperty instance, SMMetaProperty smartModel)
        {
            base.SaveDetails(environment, instance, smartModel);
            // The model's data type is stored as its CYVIVEXValue.
            instance.PropertyType = smartModel.DataType.CYVIVEXValue;

            instance.TrySetValue(SystemStrings.MultiLanguage, smartModel.MultiLanguage);
            instance.TrySetValue(SystemStrings.StringLen, smartModel.StringLen);
            instance.TrySetValue(SystemStrings.FormatString, smartModel.FormatString);
            BaseProperty p = null;
            // The category only changes when the model names one and the property has a Category
            // system property; otherwise the stored category stays.
            if (smartModel.Category != null && instance.TryGetSystemProperty(SystemStrings.Category, out p))
            {
                CYVIVEXClassList<SelectiveItem> items = p.SelectiveItems;
                // Matching goes by the selective item's Description, and an unmatched category
                // name assigns nothing.
                SelectiveItem selectiveItem = items.Find(i => smartModel.Category == i.Description);
                if (selectiveItem != null)
                {
                    instance.CategoryObject = selectiveItem;
                }
            }
        }
        protected override void SaveDependencies(CYVIVEXEnvironment environment, SMMetaProperty smartModel, MetaProperty instance)
        {
            // With no list in the model, or a list that cannot be found, the stored list setting
            // is left untouched.
            if (smartModel.SelectiveList != null)
            {
                SelectiveList list = FindSelectiveList(environment, smartModel.SelectiveList.UBIKID, smartModel.SelectiveList.Name);
                if (list != null)
                {
                    instance.TrySetValue(SystemStrings.SelectiveList, list.UID);
                }
            }
            if (smartModel.UnitItem != null)
            {
                MetaClass unitItemMetaClass;
                environment.TryGetCustomizedSystemObject(SystemObjects.UnitItems, out unitItemMetaClass);
                // The first unit item with the model's name is taken; with no hit FirstOrDefault
                // yields null, which clears the property's unit item.
                UnitItem item = (UnitItem)unitItemMetaClass.AllInstances(smartModel.UnitItem.Name).FirstOrDefault();
                instance.UnitItem = item;
            }
            if (smartModel.ReferenceUID != null)
            {
                MetaClass referencedMetaClass = FindMetaClass(environment, smartModel.ReferenceUID.Value, smartModel.ReferenceName);
                if (referencedMetaClass == null)
                {
                    // A missing target meta class is created and saved first, so the reference can
                    // be found or created against its UID.
                    referencedMetaClass = CreateMetaClass(environment, smartModel.ReferenceUID.Value, smartModel.ReferenceName, smartModel.Namespace, true);
                    referencedMetaClass.Save();
                }
                Reference reference = FindReference(environment, referencedMetaClass.UID, referencedMetaClass.Name);
                if (reference == null)
                {
                    reference = CreateReference(environment, referencedMetaClass, smartModel.Namespace);
                }
                else
                {
                    reference.TargetMetaClass = referencedMetaClass;
                    reference.Save();
                }
                if (reference != null)
                {
                    instance.MetaReference = reference;
                }
            }
            else
            {
                // A model without a reference UID removes any reference from the property.
                instance.MetaReference = null;
            }
        }
        protected override void DoDelete(CYVIVEXEnvironment environment, SMMetaProperty model, MetaProperty instance)
        {
            Relationship properties2metaclass = null;
            environment.TryGetCustomizedSystemObject(SystemObjects.R_MetaClassHasProperties, out properties2metaclass);
            CYVIVEXClassList<RelationalObject> items = instance.RelatesFrom(properties2metaclass);
            // The property is deleted only when nothing relates to it through the
            // meta-class-has-properties relationship; otherwise the call returns without deleting.
            if (items.Count <= 0)
            {
                base.DoDelete(environment, model, instance);
            }
        }
    }
}
