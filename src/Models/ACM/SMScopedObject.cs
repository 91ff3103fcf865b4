/*
 * Generic base for scoped wrappers: it holds one target model of type T in SMObject and defines
 * soft equality as soft equality of the targets, with two null targets counting as equal. The
 * derived scope classes call this check first and then compare their own scope links. Display text
 * falls back from Description to Name and then to "?".
 */
using System;

using System.Runtime.Serialization;
using System.ComponentModel;


namespace CYVIVEX.SmartModelling.Common.Models.ACM
{
    [Serializable, DataContract(IsReference = true)]
    public abstract class SMScopedObject<T> : SMObject, IScopedObject where T : SMObject
    {
        #region Fields

        private T m_smObject;

        #endregion
        #region Properties

        public override string DisplayText
        {
            get
            {
                if (!string.IsNullOrEmpty(Description))
                    return Description;

                if (!string.IsNullOrEmpty(Name))
                    return Name;

                return "?";
            }

        }

        [DataMember]
        public T SMObject
        {
            get { return m_smObject; }
            set { m_smObject = value; }
        }
        #endregion

        public override int GetHashCode()
        {
            // The hash comes only from the UBIKID, so it doesn't change when the target or a scope
            // link is reassigned.
            return base.UBIKID.GetHashCode();
        }

        protected override bool InternalSoftEquals(SMObject other)
        {
            if (other is SMScopedObject<T>)
            {
                var scoped = (other as SMScopedObject<T>);

                if (this.SMObject == null)
                {
                    if (scoped.SMObject != null)
                        return false;
                }
                else
                {
                    if (!this.SMObject.SoftEquals(scoped.SMObject))
                        return false;
                }
                return true;
            }
            return false;
        }
    }
}
