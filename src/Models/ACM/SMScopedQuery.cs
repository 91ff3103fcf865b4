/*
 * Scopes an SMQuery within a context and keeps one SMScopedQueryItem per query item. Its target
 * meta class is the query's filter class, or null when there is no query.
 * FillInScopedQueryItemsFromQuery empties the scope and rebuilds it, so status and order values
 * set on the earlier items no longer appear in the scope.
 */
using System;

using System.Runtime.Serialization;

namespace CYVIVEX.SmartModelling.Common.Models.ACM
{
    [Serializable, DataContract(IsReference = true)]
    public class SMScopedQuery : SMScopedObject<SMQuery>, ISMContextScope
    {
        private SMCollection<SMScopedQueryItem> m_scopedQueryItems;

        #region Properties

        [DataMember]
        public SMCollection<SMScopedQueryItem> ScopedQueryItems
        {
            get { return m_scopedQueryItems ?? (m_scopedQueryItems = new SMCollection<SMScopedQueryItem>()); }
            set { m_scopedQueryItems = value; }
        }

        [DataMember]
        public SMContext Context { get; set; }

        public SMMetaClass TargetMetaClass
        {
            get { return this.SMObject?.FilterClass; }
        }

        #endregion
        #region Public methods

        /// <summary>
        /// SMQuery scopes all its query items, which are already in the query (including all inherited ones)
        /// </summary>
        public void FillInScopedQueryItemsFromQuery()
        {
            if (this.SMObject != null)
            {
                // Unlike the meta class version, which only adds entries, this rebuild starts from
                // an empty list.
                this.ScopedQueryItems.Clear();

                foreach (SMQueryItem item in this.SMObject.QueryItems)
                {
                    this.ScopeQueryItem(item);
                }
            }
        }

        public SMScopedQueryItem ScopeQueryItem(SMQueryItem queryItem)
        {
            // Each call makes a new item bound to this scope. Contains decides whether that item
            // is stored, and the new item is returned either way.
            SMScopedQueryItem sqi = CommonAccess.SmartModelFactory.CreateScopedQueryItemSmartModel(queryItem, this);

            if (!this.ScopedQueryItems.Contains(sqi))
                this.ScopedQueryItems.Add(sqi);

            return sqi;

        }
        #endregion

        protected override void ClearCollections()
        {
            base.ClearCollections();
            ScopedQueryItems.Clear();
        }
    }
}
