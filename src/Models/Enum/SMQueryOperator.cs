/*
 * Wraps each QuerySearchItemOperator member in a cached SMQueryOperator whose Description is the
 * member's ToString text. GetInstance fills the cache under a lock on the first request for each
 * operator. Equals and GetHashCode use only the wrapped operator, so an instance made with the
 * public constructor still equals the cached one for the same operator.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using CYVIVEX.Kernel;

namespace CYVIVEX.SmartModelling.Common.Models.Enum
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class SMQueryOperator  : SMEnumBase<QuerySearchItemOperator>
    {
        
        private static Dictionary<QuerySearchItemOperator, SMQueryOperator> instances = new Dictionary<QuerySearchItemOperator, SMQueryOperator>();

        public static SMQueryOperator GetInstance(QuerySearchItemOperator type)
        {
            SMQueryOperator val;
            lock (instances)
            {
                if (!instances.TryGetValue(type, out val) || val == null)
                {

                    val = new SMQueryOperator(type.ToString(), type);
                    instances.Add(type, val);
                }
            }
            return val;
        }

        /// <summary>
        /// Only Description and the wrapped operator are set here, so Value keeps its default of 0.
        /// </summary>
        public SMQueryOperator(String description, QuerySearchItemOperator type)
        {
            Description = description;
            CYVIVEXValue = type;
        }

        public override bool Equals(object obj)
        {
            if (obj is SMQueryOperator)
                return this.CYVIVEXValue == ((SMQueryOperator)obj).CYVIVEXValue;

            return false;
        }

        public override int GetHashCode()
        {
            return CYVIVEXValue.GetHashCode();
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
