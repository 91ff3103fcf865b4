/*
 * Represents a unit with a symbol and a collection of unit items. ToString shows only the
 * description, and ClearCollections empties the items after the base class has cleared its own.
 */
using System;
using System.Runtime.Serialization;

namespace CYVIVEX.SmartModelling.Common.Models
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class SMUnit : SMObject
    {
        #region Fields
        /// <summary>
        /// Initialized here, and the getter re-creates the collection if null was assigned through
        /// the setter.
        /// </summary>
        private SMCollection<SMUnitItem> m_items = new SMCollection<SMUnitItem>();
        #endregion

        #region Properties

        [DataMember]
        public string Symbol { get; set; }

        [DataMember]
        public SMCollection<SMUnitItem> UnitItems
        {
            get { return m_items ?? (m_items = new SMCollection<SMUnitItem>()); }
            set { m_items = value; }
        }

        #endregion

        #region Methods
        public override string ToString()
        {
            return Description;
        }

        protected override void ClearCollections()
        {
            base.ClearCollections();
            UnitItems.Clear();
        }
        #endregion
    }
}
