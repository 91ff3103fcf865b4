/*
 * Wraps each PropertyTypes member in one cached SMPropertyTypes whose Description is the member's
 * name and whose Value is its integer. GetInstance creates entries on demand under a lock, so
 * concurrent callers get the same instance for a given member. Equality, hashing and == all go by
 * the wrapped PropertyTypes value, so instances built elsewhere still compare equal to cached
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using CYVIVEX.Kernel;

namespace CYVIVEX.SmartModelling.Common.Models.Enum
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class SMPropertyTypes : SMEnumBase<PropertyTypes>
    {
        public SMPropertyTypes()
        {

        }

        private static volatile Dictionary<PropertyTypes, SMPropertyTypes> instances = new Dictionary<PropertyTypes, SMPropertyTypes>();

        public static SMPropertyTypes GetInstance(PropertyTypes type)
        {
            SMPropertyTypes val;
            lock (instances)
            {
                if (!instances.TryGetValue(type, out val) || val == null)
                {
                    // Enum.GetName returns null for a number that has no named member, which
                    // leaves Description null.
                    var typeName = System.Enum.GetName(typeof(PropertyTypes), type);
                    val = new SMPropertyTypes(typeName, type);
                    instances.Add(type, val);
                }
            }
            return val;
        }

        private SMPropertyTypes(String description, PropertyTypes type)
        {
            Description = description;
            CYVIVEXValue = type;
            this.Value = (int)type;
        }

        /// <summary>
        /// Null-safe: null == null is true, and null compared with an instance is false.
        /// </summary>
        public static bool operator ==(SMPropertyTypes a, SMPropertyTypes b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(SMPropertyTypes a, SMPropertyTypes b)
        {
            return ReferenceEquals(a, null) ? !ReferenceEquals(b, null) : !a.Equals(b);
        }

        public override int GetHashCode()
        {
            return 13 + 7 * CYVIVEXValue.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is SMPropertyTypes)
                return this.CYVIVEXValue == ((SMPropertyTypes)obj).CYVIVEXValue;

            return false;
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
