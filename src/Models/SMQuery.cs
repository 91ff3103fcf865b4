/*
 * Describes a query made of an optional filter class, a collection of query items and a collection
 * of instances. Both collections are created on first access. Soft equality looks only at the
 * filter class, and ClearCollections empties both collections after the base class has cleared its
 * own.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using CYVIVEX.SmartModelling.Common.Attributes;

namespace CYVIVEX.SmartModelling.Common.Models
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class SMQuery : SMObject, IScopable
    {
        #region Fields

        SMCollection<SMInstance> m_instances;
        SMCollection<SMQueryItem> m_queryItems;
        SMMetaClass m_filterClass;

        #endregion

        #region Properties

        [Inspectable(InspectableAttribute.AccessLevel.Standard)]
        [Category("Query")]
        [DataMember]
        public SMMetaClass FilterClass
        {
            get { return m_filterClass; }
            set { m_filterClass = value; }
        }

        [Inspectable(InspectableAttribute.AccessLevel.Standard)]
        [Category("Query")]
        [DataMember]
        public SMCollection<SMQueryItem> QueryItems
        {
            // Created on first read; a null assigned through the setter is replaced by a new empty
            // collection on the next read.
            get { return m_queryItems ?? (m_queryItems = new SMCollection<SMQueryItem>()); }
            set { m_queryItems = value; }
        }

        /// <summary>
        /// Has no DataMember attribute, so data contract serialization does not write it, unlike
        /// FilterClass and QueryItems.
        /// </summary>
        public SMCollection<SMInstance> Instances
        {
            get { return m_instances ?? (m_instances = new SMCollection<SMInstance>()); }
            set { m_instances = value; }
        }

        #endregion

        #region Methods

        protected override bool InternalSoftEquals(SMObject o)
        {
            if (o is SMQuery)
            {
                SMQuery oq = (SMQuery)o;
                bool ret = false;
                // Query items and instances are ignored. Two queries with no filter class match
                // each other, a query with one never matches a query without one, and otherwise
                // the filter classes' SoftEquals decides.
                if (FilterClass == null)
                {
                    ret = oq.FilterClass == null;
                }
                else if (oq.FilterClass != null)
                {
                    ret = FilterClass.SoftEquals(oq.FilterClass);
                }
                return ret;
            }
            return false;
        }

        protected override void ClearCollections()
        {
            base.ClearCollections();
            QueryItems.Clear();
            Instances.Clear();
        }
        #endregion
    }
}
