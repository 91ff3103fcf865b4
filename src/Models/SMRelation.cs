using System;
using System.Runtime.Serialization;

namespace CYVIVEX.SmartModelling.Common.Models
{
    /// <summary>
    /// Relationship type between two meta classes (see SMMetaClass.Relations).
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class SMRelation : SMObject
    {
        #region Properties

        [DataMember]
        public SMMetaClass LeftTargetMetaClass { get; set; }

        [DataMember]
        public SMMetaClass RightTargetMetaClass { get; set; }

        /// <summary>
        /// True for a copy of a relation of a parent class (see SMMetaClass.InheritedRelations).
        /// </summary>
        [DataMember]
        public bool IsInherited { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Only the target meta classes are compared, side by side. A relation with left and right
        /// swapped therefore does not match.
        /// </summary>
        protected override bool InternalSoftEquals(SMObject other)
        {
            if (other is SMRelation)
            {
                SMRelation relation = (SMRelation)other;
                return AreSoftEqual(LeftTargetMetaClass, relation.LeftTargetMetaClass)
                    && AreSoftEqual(RightTargetMetaClass, relation.RightTargetMetaClass);
            }
            return false;
        }

        #endregion
    }
}
