/*
 * Defines a property of a meta class: its data type, which defaults to Value, an optional unit and
 * selective list, order, read-only, language, index, format and length settings, and an optional
 * reference by UID and name. ShallowCopy rebuilds the property through the factory with the same
 * UBIKID and copies each setting across. For soft equality the overrides declare an equal UID
 * sufficient and the namespace relevant, and InternalSoftEquals adds a comparison of data types.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models.Enum;

namespace CYVIVEX.SmartModelling.Common.Models
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class SMMetaProperty : SMObject, IScopable
    {
        private SMSelectiveList m_list;
        private SMCollection<SMSelectiveList> m_selectiveLists = new SMCollection<SMSelectiveList>();

        private SMUnitItem m_unit;
        /// <summary>
        /// A new property is a plain Value type unless DataType is set.
        /// </summary>
        private SMPropertyTypes m_type = SMPropertyTypes.GetInstance(PropertyTypes.Value);
        private int m_orderID = 0;
        private bool m_multiLanguage;
        private string m_category;
        private int m_indexCount;
        private string m_formatString;
        private int m_stringLen;
        private bool m_readOnly;

        [DataMember]
        public int OrderID 
        {
            get { return m_orderID; }
            set { m_orderID = value; }
        }

        [DataMember]
        public bool ReadOnly
        {
            get { return m_readOnly; }
            set { m_readOnly = value; }
        }

        [DataMember]
        public bool MultiLanguage 
        {
            get { return m_multiLanguage; }
            set { m_multiLanguage = value; }
        }

        [DataMember]
        public int IndexCount
        {
            get { return m_indexCount; }
            set { m_indexCount = value; }
        }

        [DataMember]
        public SMSelectiveList SelectiveList 
        {
            get { return m_list; }
            set { m_list = value; }
        }

        [DataMember]
        public Guid? ReferenceUID
        {
            get;
            set;
        }

        /// <summary>
        /// Name of the reference object -> just for export/import purposes
        /// </summary>
        [DataMember]
        public string ReferenceName { get; set; }

        public virtual bool IsUnitProperty
        {
            // Depends only on DataType, not on whether UnitItem is set.
            get { return DataType.CYVIVEXValue == PropertyTypes.Unit; }
        }

        [DataMember]
        public SMUnitItem UnitItem
        {
            get { return m_unit; }
            set { m_unit = value; }
        }

        [DataMember]
        public virtual SMPropertyTypes DataType
        {
            get { return m_type; }
            set { m_type = value; }
        }

        [DataMember]
        public string Category 
        {
            get { return m_category; }
            set { m_category = value; }
        }

        [DataMember]
        public string FormatString 
        {
            get { return m_formatString; }
            set { m_formatString = value; }
        }

        [DataMember]
        public int StringLen 
        {
            get { return m_stringLen; }
            set { m_stringLen = value; }
        }

        #region ToString
        public override string ToString()
        {
            // Example output: "Name - Description [DataType]".
            return string.Format("{0} - {1} [{2}]", Name, Description, DataType);
        }

        public override SMObject ShallowCopy()
        {
            // The copy keeps the same UBIKID. UnitItem, SelectiveList and DataType are assigned as
            // they are, and the Deleted flag is carried over.
            SMMetaProperty copy = CommonAccess.SmartModelFactory.CreateMetaPropertySmartModel(UBIKID, Namespace, Name, Description, DataType, ReadOnly);
            
            copy.Category = Category;
            copy.Deleted = Deleted;
            copy.OrderID = OrderID;
            copy.UnitItem = UnitItem;
            copy.SelectiveList = SelectiveList;
            copy.MultiLanguage = MultiLanguage;
            copy.IndexCount = IndexCount;
            copy.FormatString = FormatString;
            copy.StringLen = StringLen;
            copy.ReferenceUID = ReferenceUID;
            copy.ReferenceName = ReferenceName;

            return copy;
        }
        #endregion

        public override bool IsEqualUIDSufficientForSoftEquals
        {
            get
            {
                return true;
            }
        }

        public override bool IsNamespaceRelevant
        {
            get
            {
                return true;
            }
        }

        protected override bool InternalSoftEquals(SMObject o)
        {
            // Cases: both types null gives true. This type null and the other set gives false.
            // This type set and the other null leaves typeEquals false. When both are set,
            // SMPropertyTypes.Equals decides. A non-SMMetaProperty always gives false.
            if (o is SMMetaProperty)
            {
                var p = (SMMetaProperty)o;
                bool typeEquals = false;
                if (DataType == null)
                {
                    typeEquals = (p.DataType == null);
                }
                else if (p.DataType != null)
                {
                    typeEquals = DataType.Equals(p.DataType);
                }

                return typeEquals;
            }
            return false;
        }

    
    }
}
