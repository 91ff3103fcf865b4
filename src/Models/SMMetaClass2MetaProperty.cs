using System;
using System.Runtime.Serialization;

namespace CYVIVEX.SmartModelling.Common.Models
{
    /// <summary>
    /// Link "meta class has meta property" with the details of the link (the kernel relation between the two).
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class SMMetaClass2MetaProperty : SMObject
    {
        #region Properties

        [DataMember]
        public SMMetaClass MetaClass { get; set; }

        [DataMember]
        public SMMetaProperty MetaProperty { get; set; }

        [DataMember]
        public bool ChangeLogActive { get; set; }

        [DataMember]
        public int OrderID { get; set; }

        /// <summary>
        /// True for a copy of a link of a parent class (see SMMetaClass.InheritedMetaProperties).
        /// </summary>
        [DataMember]
        public bool IsInherited { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Soft equal when both ends are soft equal, a null end matching only a null end; the name
        /// still counts through SoftEquals. ChangeLogActive, OrderID and IsInherited play no part,
        /// so links that differ only in those values are soft equal.
        /// </summary>
        protected override bool InternalSoftEquals(SMObject other)
        {
            if (other is SMMetaClass2MetaProperty)
            {
                SMMetaClass2MetaProperty m2p = (SMMetaClass2MetaProperty)other;
                return AreSoftEqual(MetaClass, m2p.MetaClass)
                    && AreSoftEqual(MetaProperty, m2p.MetaProperty);
            }
            return false;
        }

        #endregion
    }
}
