/*
 * Maps a kernel RelationalObject to an SMInstance and writes its property values back. Find and
 * Create resolve the object through the model's meta class. Create also swaps the model's UBIKID
 * for the new object's UID and keeps the old one in PreviousUBIKID. SaveProperties copies each
 * model property value, and its indexed values, onto the matching kernel property by meta-property
 * name.
 */
using System;
using System.Linq;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models;


namespace CYVIVEX.SmartModelling.Common.Provider
{
    public class InstanceSmartModelProvider : IndividualSmartModelProvider<SMInstance, RelationalObject>
    {
        protected override RelationalObject Find(CYVIVEXEnvironment environment, SMInstance sm)
        {
            // When the model has no MetaClass, the meta class id, name and system flag all go to
            // FindInstance as null.
            Guid? metaClassUid = null;            
            string metaClassName = null;
            if (sm.MetaClass != null)
            {
                metaClassUid = sm.MetaClass.UBIKID;
                metaClassName = sm.MetaClass.Name;
            }

            return FindInstance(environment, metaClassUid, metaClassName, sm.MetaClass?.IsSystemObject, sm.UBIKID, sm.Name);
        }

        protected override SMInstance Load(CYVIVEXEnvironment environment, SMInstance descriptor, RelationalObject instance)
        {
            SMMetaClass smMetaClass = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(instance.MetaClass);
            SMInstance result = CommonAccess.SmartModelFactory.CreateInstanceSmartModel(instance, smMetaClass);
            // A previous id held by the descriptor is carried onto the freshly built model.
            if (descriptor.PreviousUBIKID!=null)
            {
                result.PreviousUBIKID = descriptor.PreviousUBIKID;
            }

            LoadProperties(environment, instance, smMetaClass, result);

            return result;
        }

        protected void LoadProperties(CYVIVEXEnvironment environment, RelationalObject instance, SMMetaClass smm, SMInstance smi)
        {            
            foreach (BaseProperty bp in instance.Properties)
            {                
                SMProperty sm = CommonAccess.SmartModelFactory.CreatePropertySmartModel(bp, instance, smi);
                smi.Properties.Add(sm);
                // Every loaded property is marked as having its direct dependencies specified.
                sm.GradeOfSpecification = GradeOfSpecification.DIRECT_DEPENDENCIES_SPECIFIED;
            }
        }

        protected override RelationalObject Create(CYVIVEXEnvironment environment, SMInstance sm)
        {
            RelationalObject result = null;
            // Without a matching meta class nothing is created and null is returned.
            MetaClass mclass = FindMetaClass(environment, sm.MetaClass.UBIKID, sm.MetaClass.Name, sm.MetaClass.IsSystemObject);
            if (mclass != null)
            {                
                // The new object is created with the model's UBIKID.
                result = mclass.CreateNewInstance(sm.UBIKID);
                try
                {
                    // If setting the name throws, the exception is ignored and the object is still
                    // returned.
                    result.Name = sm.Name;
                }
                catch (Exception e)
                {
                    
                }

                // The model's old id goes into PreviousUBIKID, and the model adopts the UID the
                // kernel object actually received.
                sm.PreviousUBIKID = sm.UBIKID;
                sm.UBIKID = result.UID;
            }

            return result;
        }
        protected override void SaveDependencies(CYVIVEXEnvironment environment, SMInstance smartModel, RelationalObject instance)
        {
            SaveProperties(environment, smartModel, instance);
        } 

        protected void SaveProperties(CYVIVEXEnvironment environment, SMInstance smartModel, RelationalObject instance)
        {
            foreach (BaseProperty p in instance.Properties)
            {
                // Signature properties are never written here.
                if (p.MetaProperty.IsSignature) continue;

                // The first model property with the same meta-property name is used. Kernel
                // properties with no such entry are left untouched.
                SMProperty sm = smartModel.Properties.FirstOrDefault(item => item != null && item.MetaProperty != null && item.MetaProperty.Name == p.MetaProperty.Name);
                if (sm == null)
                    continue;
                
                object value = sm.PropertyValue;
                // A referenced smart model is stored by its UBIKID, and a byte array as Base64
                // text. For example, bytes {1, 2, 3} become "AQID".
                if (value is SMObject)
                    value = ((SMObject)value).UBIKID;
                if (value is byte[])
                    value = Convert.ToBase64String(value as byte[]);

                try
                {
                    // A value the owner rejects is ignored, and the loop moves on to the index
                    // values and the next property.
                    p.Owner.SetValue(p.MetaProperty.Name, value); 
                }
                catch (Exception e)
                {
                }

                // Each indexed value is written at its own position i. Only SMObject values are
                // converted to their UBIKID.
                for (int i=0; i < sm.IndexValues.Count; i++)
                {
                    object iValue = sm.IndexValues[i];
                    if (iValue is SMObject)
                        iValue = ((SMObject)iValue).UBIKID;

                    try
                    {
                        p.Owner.SetValue(p.MetaProperty.Name, i, iValue);
                    }
                    catch (Exception e)
                    {
                    }
                    
                }
            }
        }
    }
}
