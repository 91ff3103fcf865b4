/*
 * Represents one condition of a query: a filter value, an operator, a link keyword and an order
 * position. It can be seeded from a meta-property. Soft equality compares the owning query, the
 * operator, the link and the filter value.
 */
using System;
using System.Runtime.Serialization;

namespace CYVIVEX.SmartModelling.Common.Models
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class SMQueryItem : SMObject, IScopable
    {
        /// <summary>
        /// Starts at -1 until an order is assigned.
        /// </summary>
        private int m_orderID = -1;

        #region Properties

        [DataMember]
        public SMQuery Query { get; set; }

        [DataMember]
        public string Link { get; set; }

        [DataMember]
        public object FilterValue { get; set; }

        [DataMember]
        public string Operator { get; set; }

        [DataMember]
        public int OrderID { get { return m_orderID; } set { m_orderID = value; } }
        #endregion

        #region Constructors
        public SMQueryItem() { }

        /// <summary>
        /// Copies the name and description and defaults the condition to "=" joined with "AND". A
        /// null meta-property leaves every member at its default, so Operator and Link stay null.
        /// </summary>
        public SMQueryItem(SMMetaProperty fromProperty)
        {
            if (fromProperty != null)
            {
                this.Name = fromProperty.Name;
                this.Description = fromProperty.Description;
                this.Operator = "=";
                this.Link = "AND";
            }
        }
        #endregion

        #region Methods
        protected override bool InternalSoftEquals(SMObject other)
        {
            if (other is SMQueryItem)
            {
                SMQueryItem oqi = (SMQueryItem)other;
                // The other item's Query is passed to SoftEquals even when it is null; OrderID,
                // Name and Description are not compared.
                if (Query == null && oqi.Query != null) return false;
                if (Query != null)
                {
                    if (!Query.SoftEquals(oqi.Query)) return false;
                }
                // Plain string comparison, so "and" and "AND" differ.
                if (this.Operator != oqi.Operator) return false;
                if (this.Link != oqi.Link) return false;
                // Two null values match. Otherwise the value's own Equals decides, so a boxed int
                // 1 and a boxed long 1 do not match.
                if (FilterValue == null)
                {
                    if (oqi.FilterValue != null)
                    {
                        return false;
                    }
                }
                if (FilterValue != null)
                {
                    if (!FilterValue.Equals(oqi.FilterValue))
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
