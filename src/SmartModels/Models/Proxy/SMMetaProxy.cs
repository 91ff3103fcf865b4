/*
 * Describes a proxy for a meta class: its own proxy properties, a TargetMetaClass, an ExternalID
 * and an optional Parent whose properties it inherits. Inherited properties are never stored; on
 * every read they are rebuilt as shallow copies flagged IsInherited by walking up the Parent
 * chain. New properties come from CreateMetaProxyProperty, which
 * FillInProxyMetaPropertiesFromMetaClass calls for each target meta property, or from
 * AddCopyOfMetaProxyProperty. Both reject a property that clashes, by AreConflicting, with an own
 * or an inherited one.
 */
using System;
using System.Runtime.Serialization;

using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.SmartModels.Models.Proxy
{
    [Serializable, DataContract(IsReference = true)]
    public class SMMetaProxy : SMObject
    {
        #region Properties

        private SMCollection<SMMetaProxyProperty> m_metaProxyProperties = new SMCollection<SMMetaProxyProperty>();

        [DataMember]
        public SMMetaProxy Parent { get; set; }

        [DataMember]
        public SMMetaClass TargetMetaClass { get; set; }

        [DataMember]
        public string ExternalID { get; set; }

        public SMCollection<SMMetaProxyProperty> InheritedMetaProxyProperties
        {
            get
            {
                SMCollection<SMMetaProxyProperty> props = new SMCollection<SMMetaProxyProperty>();
                
                // The order is the parent's own properties, then the parent's inherited ones,
                // found recursively. Example: grandparent G owns g1 and parent P owns p1; reading
                // this on a child of P gives a copy of p1, then a copy of a copy of g1.
                if (this.Parent != null)
                {
                    foreach (SMMetaProxyProperty mp in this.Parent.MetaProxyProperties)
                    {
                        SMMetaProxyProperty inheritedCopy = (SMMetaProxyProperty)mp.ShallowCopy();
                        inheritedCopy.IsInherited = true;
                        props.Add(inheritedCopy);
                    }

                    foreach (SMMetaProxyProperty mp in this.Parent.InheritedMetaProxyProperties)
                    {
                        SMMetaProxyProperty inheritedCopy = (SMMetaProxyProperty)mp.ShallowCopy();
                        inheritedCopy.IsInherited = true;
                        props.Add(inheritedCopy);
                    }

                }
                return props;
            }
        }

        public SMCollection<SMMetaProxyProperty> AllMetaProxyProperties()
        {
            // Own properties come first, followed by newly built inherited copies. Changing those
            // copies doesn't change the parent's property objects.
            SMCollection<SMMetaProxyProperty> props = new SMCollection<SMMetaProxyProperty>(this.MetaProxyProperties, true);
            props.AddAll(this.InheritedMetaProxyProperties);
            return props;
        }

        [DataMember]
        public SMCollection<SMMetaProxyProperty> MetaProxyProperties
        {
            get { return m_metaProxyProperties ?? (m_metaProxyProperties = new SMCollection<SMMetaProxyProperty>()); }
            set { m_metaProxyProperties = value; }
        }

        #endregion
        #region Check methods

        /// <summary>
        /// MetaClass scopes all its properties, which are already in the metaclass (with all subclasses)
        /// </summary>
        public void FillInProxyMetaPropertiesFromMetaClass()
        {
            if (this.TargetMetaClass != null)
            {
                // Only the target meta class's MetaProperties are read here, not its inherited
                // ones, and each one goes through CreateMetaProxyProperty.
                foreach (SMMetaClass2MetaProperty mp in this.TargetMetaClass.MetaProperties)
                {
                    this.CreateMetaProxyProperty(mp.MetaProperty);
                }
            }
        }

        public SMMetaProxyProperty CreateMetaProxyProperty(SMMetaProperty metaProperty)
        {
            SMMetaProxyProperty smp = null;
            if (metaProperty != null && metaProperty.Name != null)
            {
                // The meta property's name becomes both Name and CYVIVEXPropertyName, with a fresh
                // Guid and this proxy's Namespace. No external ID, key flag, export, import or
                // reference target is set.
                smp = CommonAccess.SmartModelFactory.CreateMetaProxyPropertySmartModel(Guid.NewGuid(), Namespace, metaProperty.Name, metaProperty.Description, metaProperty.Name, metaProperty.DataType, null, false, false, false, null, this);
                smp.AreDirectDependenciesSpecified = true;
                SMMetaProxyProperty conflictingProperty = this.AllMetaProxyProperties().Find(m => this.AreConflicting(m, smp));
                // A clash leaves the collection unchanged, but the new, unstored property is still
                // returned.
                if (conflictingProperty == null)
                {
                    this.MetaProxyProperties.Add(smp);
                }
            }
            return smp;
        }

        protected bool AreConflicting(SMMetaProxyProperty a, SMMetaProxyProperty b)
        {
            // Two properties clash when their Names are equal, including two null Names, or when
            // their CYVIVEXPropertyName values are equal and not null.
            return (a != null && b != null && (a.Name == b.Name || (a.CYVIVEXPropertyName != null && a.CYVIVEXPropertyName == b.CYVIVEXPropertyName)));
        }
        public bool AddCopyOfMetaProxyProperty(SMMetaProxyProperty property)
        {
            SMMetaProxyProperty newProperty = (SMMetaProxyProperty)property.ShallowCopy();
            newProperty.MetaProxy = this;
            newProperty.AreExtendedDetailsSpecified = true;

            SMCollection<SMMetaProxyProperty> props = this.AllMetaProxyProperties();
            SMMetaProxyProperty conflictingProperty = props.Find(m => this.AreConflicting(m, newProperty));
            // A clash with a deleted property revives that property instead of adding the copy,
            // and a clash with a live one returns false. The copy is stored only when there is no
            // clash.
            if (conflictingProperty != null && conflictingProperty.Deleted)
            {
                //undelete
                conflictingProperty.Deleted = false;
                return true;
            }
            else if (conflictingProperty == null)
            {
                this.m_metaProxyProperties.Add(newProperty);
                return true;
            }
            else
                return false;
        }

        #endregion
    }
}
