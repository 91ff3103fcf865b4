/*
 * Marks a property as inspectable at an access level and lets callers test a property descriptor
 * for such marks.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace CYVIVEX.SmartModelling.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
    public class InspectableAttribute : Attribute
    {
        public enum AccessLevel
        {
            Standard,
            Admin,
        }


        public InspectableAttribute(AccessLevel level)
        {
            Level = level;
        }



        public AccessLevel Level { get; set; }

        public static bool IsInspectableProperty(PropertyDescriptor property)
        {
            // This only checks that at least one mark is present; the Level of any mark, and there
            // may be several since AllowMultiple is set, is ignored.
            return property.Attributes.OfType<InspectableAttribute>().Any();
        }
    }
}
