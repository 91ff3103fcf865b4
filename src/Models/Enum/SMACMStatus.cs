/*
 * Models a publication status as a numbered value with a description, with equality and both ==
 * forms based on Value alone. The extension maps ACMVisibility members to status instances.
 * Because equality ignores identity and description, a status from the extension equals the static
 * field with the same number: VISIBLE gives a status that == READONLY, since both have Value 2.
 */
using System;
using System.Runtime.Serialization;
using CYVIVEX.SmartModelling.Common.Models.ACM;

namespace CYVIVEX.SmartModelling.Common.Models.Enum
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class SMACMStatus : SMEnumBase<string>
    {
        public SMACMStatus()
        {

        }
        public SMACMStatus(string description, int value)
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
            if (obj is SMACMStatus)
                return this.Value == ((SMACMStatus)obj).Value;

            return false;
        }

        public static readonly SMACMStatus NOTSLESSAMETA = new SMACMStatus("Not published", 0), READONLY = new SMACMStatus("Visible", 2), READWRITE = new SMACMStatus("Writable", 3);
        public override int GetHashCode() { return Value; }
        /// <summary>
        /// Two nulls are equal, and a null on the left is unequal to any non-null right side.
        /// Otherwise Equals compares Value.
        /// </summary>
        public static bool operator ==(SMACMStatus a, SMACMStatus b) { return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b)); }
        public static bool operator !=(SMACMStatus a, SMACMStatus b) { return !(a == b); }
        /// <summary>
        /// Lets code compare a status against a raw number; a null status equals no number.
        /// </summary>
        public static bool operator ==(SMACMStatus a, int b) { return !ReferenceEquals(a, null) && a.Value == b; }
        public static bool operator !=(SMACMStatus a, int b) { return !(a == b); }
    }

    public static class SMACMStatusExtensions
    {
        static SMACMStatus notpublished = new SMACMStatus("Not published", 0);
        static SMACMStatus visible = new SMACMStatus("Visible", 2);
        /// <summary>
        /// Hidden, with Value 1, exists only here and not among the public static fields.
        /// </summary>
        static SMACMStatus hidden = new SMACMStatus("Hidden", 1);
        static SMACMStatus writable = new SMACMStatus("Writable", 3);

        public static SMACMStatus GetSMACMStatus(this ACMVisibility val)
        {
            SMACMStatus status = null;
            // Any ACMVisibility value without a case leaves the result null.
            switch (val)
            {
                case ACMVisibility.NOTPUBLISHED:
                    status = notpublished;
                    break;
                case ACMVisibility.HIDDEN:
                    status = hidden;
                    break;
                case ACMVisibility.VISIBLE:
                    status = visible;
                    break;
                case ACMVisibility.WRITABLE:
                    status = writable;
                    break;
            }
            return status;
        }
    }
}
