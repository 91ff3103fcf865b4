/*
 * Scopes one SMMetaProperty inside an SMScopedMetaClass and adds the visibility status, order and
 * priority values shown under the Visibility and Property categories. Soft equality needs
 * soft-equal target properties, which the base class checks, and soft-equal or both-null meta
 * class scopes. As a result, the same property scoped in two different meta class scopes gives two
 * distinct entries.
 */
using System;

using System.Runtime.Serialization;
using CYVIVEX.SmartModelling.Common.Attributes;
using CYVIVEX.SmartModelling.Common.Models.Enum;
using System.ComponentModel;

namespace CYVIVEX.SmartModelling.Common.Models.ACM
{
    [Serializable, DataContract(IsReference = true)]
    public class SMScopedMetaProperty : SMScopedObject<SMMetaProperty>
    {
        #region Properties
        [DataMember]
        public SMScopedMetaClass MetaClassScope { get; set; }
        
        /// <summary>
        /// New entries start with the status text "Not published" and number 0, and with OrderID 0.
        /// </summary>
        private SMACMStatus m_acmVisibility = new SMACMStatus("Not published", 0);
        private int m_orderID = 0;

        [DataMember]
        [Inspectable(InspectableAttribute.AccessLevel.Standard)]
        [Category("Visibility")]
        public SMACMStatus ACMStatus
        {
            get { return m_acmVisibility; }
            set { m_acmVisibility = value; }
        }

        [DataMember]
        [Inspectable(InspectableAttribute.AccessLevel.Standard)]
        [Category("Property")]
        public int OrderID
        {
            get { return m_orderID; }
            set { m_orderID = value; }
        }

        [DataMember]
        [Inspectable(InspectableAttribute.AccessLevel.Standard)]
        [Category("Property")]
        public int Priority { get; set; }

        #endregion

        protected override bool InternalSoftEquals(SMObject other)
        {
            if ((other is SMScopedMetaProperty) && base.InternalSoftEquals(other))
            {
                SMScopedMetaProperty scoped = other as SMScopedMetaProperty;

                // A null scope matches only another null scope; otherwise the two scopes must be
                // soft-equal.
                if (this.MetaClassScope == null)
                {
                    if (scoped.MetaClassScope != null)
                        return false;
                }
                else
                {
                    if (!this.MetaClassScope.SoftEquals(scoped.MetaClassScope))
                        return false;
                }
                return true;
            }
            return false;
        }
    }
}
