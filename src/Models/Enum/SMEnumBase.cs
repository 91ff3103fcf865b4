/*
 * Base for enumeration-like classes holding a number, a description and a typed value. CompareTo
 * orders by Description. Any object that is not an SMEnumBase<T> compares as equal, returning 0.
 */
using System;
using System.Runtime.Serialization;

namespace CYVIVEX.SmartModelling.Common.Models.Enum
{
    [Serializable]
    [DataContract(IsReference = true)]
    public abstract class SMEnumBase<T> : IComparable
    {
        [DataMember]
        public T CYVIVEXValue { get; set; }
        [DataMember]
        public int Value { get; set; }
        [DataMember]
        public string Description { get; set; }

        public override string ToString()
        {
            return Convert.ToString(Value) + "-" + Description;
        }
        public int CompareTo(object other)
        {
            if (other is SMEnumBase<T>)
                return this.Description.CompareTo(((SMEnumBase<T>)other).Description);
            else
                return 0;
        }
    }
}
