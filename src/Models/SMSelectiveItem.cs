/*
 * Represents one entry of a selective list: a value and the list that owns it. Two entries are
 * soft-equal when their owning lists are soft-equal and their values are equal.
 */
using System;
using System.Runtime.Serialization;

namespace CYVIVEX.SmartModelling.Common.Models
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class SMSelectiveItem : SMObject
    {
        #region Properties

        [DataMember]
        public SMSelectiveList SelectiveList { get; set; }

        [DataMember]
        public object Value { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// True here, unlike SMProperty, which returns false.
        /// </summary>
        public override bool IsEqualUIDSufficientForSoftEquals
        {
            get { return true; }
        }

        protected override bool InternalSoftEquals(SMObject other)
        {
            if (other is SMSelectiveItem)
            {
                SMSelectiveItem otherItem = (SMSelectiveItem)other;
                // Entries with no owning list match only entries that also have none.
                if (SelectiveList == null)
                {
                    if (otherItem.SelectiveList != null)
                    {
                        return false;
                    }
                }
                if (SelectiveList != null)
                {
                    // SelectiveList is statically typed, so this calls SMSelectiveList's own
                    // overload, which also compares DataType.
                    if (!SelectiveList.SoftEquals(otherItem.SelectiveList))
                    {
                        return false;
                    }
                }
                if (Value == null)
                {
                    if (otherItem.Value != null)
                    {
                        return false;
                    }
                }
                // Uses the boxed value's Equals, so values of different numeric types do not match
                // even when they are numerically equal.
                if (Value != null)
                {
                    if (!Value.Equals(otherItem.Value))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        #endregion
    }
}
