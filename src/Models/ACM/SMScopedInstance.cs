/*
 * Wraps an SMInstance as a scoped object that belongs to a scoped meta class and can hold child
 * scoped instances. Its context is not stored but read through MetaClassScope, so it is null
 * whenever no meta class scope is set. Two scoped instances are soft-equal only when their targets
 * are, which the base class checks, and their meta class scopes also match.
 */
using System;

using System.Runtime.Serialization;

namespace CYVIVEX.SmartModelling.Common.Models.ACM
{
    [Serializable, DataContract(IsReference = true)]
    public class SMScopedInstance : SMScopedObject<SMInstance>
    {
        #region Fields

        private SMCollection<SMScopedInstance> m_children = new SMCollection<SMScopedInstance>();

        #endregion
        #region Properties

        [DataMember]
        public SMCollection<SMScopedInstance> Children
        {
            // If the field is null, for example after a null was assigned, the getter puts a new
            // empty collection in its place, so callers never get null.
            get { return m_children ?? (m_children = new SMCollection<SMScopedInstance>()); }
            set { m_children = value; }
        }

        [DataMember]
        public SMScopedMetaClass MetaClassScope { get; set; }

        public SMContext Context
        {
            get { return (MetaClassScope != null) ? MetaClassScope.Context : null; }
        }

        #endregion
        #region Check methods

        public override bool IsNameRelevant
        {
            get { return false; }
        }

        protected override bool InternalSoftEquals(SMObject other)
        {
            // Two scopes match only when their targets are soft-equal (the base check) and their
            // MetaClassScope values are either both null or soft-equal.
            if ((other is SMScopedInstance) && base.InternalSoftEquals(other))
            {
                var scoped = (other as SMScopedInstance);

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
        #endregion

        protected override void ClearCollections()
        {
            base.ClearCollections();
            this.Children.Clear();
        }
    }
}
