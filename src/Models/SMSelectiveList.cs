/*
 * Holds the items a selective property can take, together with the data type of their values. The
 * item collection is created on first access. A typed SoftEquals overload adds a data type check
 * to base soft equality.
 */
using System;
using System.Runtime.Serialization;
using CYVIVEX.SmartModelling.Common.Models.Enum;

namespace CYVIVEX.SmartModelling.Common.Models
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class SMSelectiveList : SMObject
    {
        #region Fields

        SMCollection<SMSelectiveItem> m_selectiveItems;

        SMPropertyTypes m_type;
        #endregion

        #region Properties

        [DataMember]
        public SMPropertyTypes DataType
        {
            get { return m_type; }
            set { m_type = value; }
        }

        [DataMember]
        public SMCollection<SMSelectiveItem> SelectiveItems
        {
            // Created on first read; a null assigned through the setter is replaced on the next
            // read.
            get { return m_selectiveItems ?? (m_selectiveItems = new SMCollection<SMSelectiveItem>()); }
            set { m_selectiveItems = value; }
        }
        #endregion

        #region Methods
        public override string ToString()
        {
            // A list with Description "Colors" and three items prints "Colors [3]".
            return Description + " [" + SelectiveItems.Count + "]";
        }

        public bool SoftEquals(SMSelectiveList sml)
        {
            // The data type is compared only after base soft equality succeeds; the &&
            // short-circuits otherwise.
            return base.SoftEquals(sml) && sml.DataType.Equals(DataType);
        }

        protected override void ClearCollections()
        {
            base.ClearCollections();
            SelectiveItems.Clear();
        }
        #endregion
    }
}
