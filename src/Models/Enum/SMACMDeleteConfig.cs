/*
 * A named integer option whose identity is its Value. Equals and GetHashCode use Value only, so
 * two instances with the same number but different descriptions are equal. ToString shows only the
 * description.
 */
using System;
using System.Runtime.Serialization;
using CYVIVEX.SmartModelling.Common.Models.ACM;

namespace CYVIVEX.SmartModelling.Common.Models.Enum
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class SMACMDeleteConfig : SMEnumBase<string>
    {
        public SMACMDeleteConfig()
        {

        }
        public SMACMDeleteConfig(string description, int value)
        {
            Description = description;
            Value = value;
        }
        public override string ToString()
        {
            return Description;
        }

        public override bool Equals(object obj)
        {
            if (obj is SMACMDeleteConfig)
                return this.Value == ((SMACMDeleteConfig)obj).Value;

            return false;
        }

        public override int GetHashCode()
        {
            return Value;
        }
    }
}
