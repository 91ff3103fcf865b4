/*
 * Represents a unit item with a symbol, a factor, an offset and a base unit. Soft equality
 * compares only the base unit, through the unit's SoftEquals.
 */
using System;
using System.Runtime.Serialization;

namespace CYVIVEX.SmartModelling.Common.Models
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class SMUnitItem : SMObject
    {
        #region Properties

        [DataMember]
        public string Symbol { get; set; }

        [DataMember]
        public double Factor { get; set; }

        [DataMember]
        public double Offset { get; set; }

        [DataMember]
        public SMUnit UnitBase { get; set; }
        #endregion

        #region Methods
        public override string ToString()
        {
            // Description "Metre" with Symbol "m" prints "Metre (m)".
            return Description + " (" + Symbol + ")";
        }

        protected override bool InternalSoftEquals(SMObject other)
        {
            if (other is SMUnitItem)
            {
                SMUnitItem otherUnitItem = (SMUnitItem)other;
                // Symbol, Factor and Offset are not compared, so items that differ only in those
                // values count as soft-equal.
                if (UnitBase == null)
                {
                    if (otherUnitItem.UnitBase != null)
                    {
                        return false;
                    }
                }
                if (UnitBase != null)
                {
                    if (!UnitBase.SoftEquals(otherUnitItem.UnitBase))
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
