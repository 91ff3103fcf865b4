using System;
using System.Runtime.Serialization;

namespace CYVIVEX.SmartModelling.Common.Models
{
    /// <summary>
    /// A relation of the given type between two instances.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class SMRelationInstance : SMObject
    {
        #region Properties

        [DataMember]
        public SMRelation Relation { get; set; }

        [DataMember]
        public SMInstance LeftInstance { get; set; }

        [DataMember]
        public SMInstance RightInstance { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// A relation instance is identified by its relation and its two instances; it usually has no name.
        /// </summary>
        public override bool IsNameRelevant
        {
            get { return false; }
        }

        /// <summary>
        /// The relation type and both instances must match side by side. The same instances with
        /// left and right swapped do not match.
        /// </summary>
        protected override bool InternalSoftEquals(SMObject other)
        {
            if (other is SMRelationInstance)
            {
                SMRelationInstance ri = (SMRelationInstance)other;
                return AreSoftEqual(Relation, ri.Relation)
                    && AreSoftEqual(LeftInstance, ri.LeftInstance)
                    && AreSoftEqual(RightInstance, ri.RightInstance);
            }
            return false;
        }

        #endregion
    }
}
