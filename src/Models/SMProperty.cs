/*
 * Holds one property value of a model instance together with its meta-property and a list of index
 * values. The raw value can also be read and written as an item of the meta-property's selective
 * list. Identity has two levels. Equals compares the name and the owning instance's UBIKID. Soft
 * equality is keyed on the instance's UBIKID, or on name and runtime type when there is no
 * instance, and is decided by the instances' own SoftEquals.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CYVIVEX.SmartModelling.Common.Models
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class SMProperty : SMObject, IScopable
    {
        #region Properties

        [DataMember]
        public SMInstance Instance { get; set; }

        [DataMember]
        public SMMetaProperty MetaProperty { get; set; }

        [DataMember]
        public object PropertyValue
        {
            get
            {
                return m_propertyValue;
            }
            set
            {
                m_propertyValue = value;
            }
        }

        [DataMember]
        public List<object> IndexValues
        {
            get
            {
                // Created on first read, so callers always get a list and never null.
                if (m_indexValues == null) m_indexValues = new List<object>();
                return m_indexValues;
            }
            set
            {
                // An incoming list is copied into a new list, so later changes to the caller's
                // list do not reach this property; assigning null keeps the current list instead
                // of clearing it.
                if (m_indexValues == null) m_indexValues = new List<object>();
                if (value != null)
                {
                    m_indexValues = new List<object>(value);
                }
            }
        }

        public SMSelectiveItem SelectedValue
        {
            get
            {
                // Not stored: it is looked up again from PropertyValue on every read.
                return GetSelectedValue();
            }
            set
            {
                // Only the item's Value is kept, not the item itself; assigning null sets
                // PropertyValue to null.
                PropertyValue = value == null ? null : value.Value;
            }
        }
        #endregion

        #region Methods

        private SMSelectiveItem GetSelectedValue()
        {
            // MetaProperty must be set before this is read. It returns the first item whose Value
            // equals PropertyValue, and null when there is no list or no match. Items with a null
            // Value are skipped, so a null PropertyValue never selects an item.
            if (MetaProperty.SelectiveList != null)
            {
                foreach (SMSelectiveItem si in MetaProperty.SelectiveList.SelectiveItems)
                {
                    if (si.Value != null && si.Value.Equals(PropertyValue)) return si;
                }
            }
            return null;
        }

        public override int GetHashCode()
        {
            // Adds three times the instance's hash to the base hash; a property without an
            // instance contributes only the base hash.
            return base.GetHashCode() + (Instance != null ? 3 * Instance.GetHashCode() : 0);
        }

        public override string ToString()
        {
            return string.Format("{0} - {1}", Name, Description);
        }

        /// <summary>
        /// Always false for properties, unlike SMSelectiveItem, which returns true.
        /// </summary>
        public override bool IsEqualUIDSufficientForSoftEquals
        {
            get { return false; }
        }

        public override bool Equals(SMObject other)
        {
            if (other is SMProperty)
            {
                SMProperty otherProperty = (SMProperty)other;
                // The null-conditional access makes two same-named properties without instances
                // compare equal, since both UBIKIDs are then null.
                if (otherProperty.Name != Name || otherProperty.Instance?.UBIKID != Instance?.UBIKID) return false;
                return true;
            }
            return false;
        }

        public override List<object> GetEssentialSoftEqualsKeys()
        {
            var keys = new List<object>();
            // With an instance, the UBIKID is the only key; the property name is not part of it.
            if (Instance != null)
            {
                keys.Add(Instance.UBIKID);
            }
            else
            {
                keys.Add(Name);
                keys.Add(GetType());
            }
            return keys;
        }

        protected override bool InternalSoftEquals(SMObject other)
        {
            if (other is SMProperty)
            {
                SMProperty otherProperty = (SMProperty)other;
                bool ret = false;
                // Both instances null gives true, exactly one null gives false, and otherwise the
                // instances' own SoftEquals decides.
                if (Instance == null)
                {
                    ret = otherProperty.Instance == null;
                }
                else if (otherProperty.Instance != null)
                {
                    ret = Instance.SoftEquals(otherProperty.Instance);
                }
                return ret;
            }
            return false;
        }
        protected override void ClearCollections()
        {
            base.ClearCollections();
            // Goes through the getter, so this works even when the backing list was never created.
            IndexValues.Clear();
        }

        #endregion

        private object m_propertyValue;
        private List<object> m_indexValues = new List<object>();
    }
}
