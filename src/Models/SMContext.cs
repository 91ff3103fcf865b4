/*
 * Holds one context's model content as separate serializable collections: root and infrastructure
 * queries, root and all scopes, scoped connections, and root and infrastructure scoped instances,
 * plus a view name. Each collection property rebuilds its backing field when that field is null,
 * so readers always get a collection object. ClearCollections empties all of them after the base
 * class has cleared its own.
 */
using System;
using System.Runtime.Serialization;
using CYVIVEX.Kernel;
using CYVIVEX.Kernel.Content;
using CYVIVEX.Kernel.Content.Items;
using CYVIVEX.Kernel.Content.Logging;
using CYVIVEX.SmartModelling.Common.Models.ACM;
using CYVIVEX.SmartModelling.Common.SmartModels;
using CYVIVEX.SmartModelling.Common.Models.Interfaces;
using System.Xml.Serialization;
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Models
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class SMContext : SMObject, IScopable
    {
        /// <summary>
        /// Root and infrastructure queries are kept in separate collections, and the scoped
        /// instances below are split the same way.
        /// </summary>
        private SMCollection<SMQuery> m_rootQueries = new SMCollection<SMQuery>();
        private SMCollection<SMQuery> m_infraQueries = new SMCollection<SMQuery>();
        private SMCollection<ISMContextScope> m_rootScopes = new SMCollection<ISMContextScope>();
        private SMCollection<ISMContextScope> m_allScopes = new SMCollection<ISMContextScope>();
        private SMCollection<SMScopedConnection> m_allConnections = new SMCollection<SMScopedConnection>();
        private SMCollection<SMScopedInstance> m_rootObjects = new SMCollection<SMScopedInstance>();
        private SMCollection<SMScopedInstance> m_infraObjects = new SMCollection<SMScopedInstance>();

        [DataMember]
        public SMCollection<SMScopedConnection> AllConnections 
        { 
            // The null-coalescing assignment puts back an empty collection when the field is null,
            // for example after data-contract deserialization, which does not run field
            // initializers. The internal setter means only this assembly can replace the
            // collection.
            get { return m_allConnections ?? (m_allConnections = new SMCollection<SMScopedConnection>()); }
            internal set { m_allConnections = value; } 
        }

        [DataMember]
        public SMCollection<ISMContextScope> AllScopes 
        {
            get { return m_allScopes ?? (m_allScopes = new SMCollection<ISMContextScope>()); }
            internal set { m_allScopes = value; } 
        }

        [DataMember]
        public SMCollection<SMScopedInstance> RootObjects
        {
            get { return m_rootObjects ?? (m_rootObjects = new SMCollection<SMScopedInstance>()); }
            internal set { m_rootObjects = value; }
        }

        [DataMember]
        public SMCollection<SMScopedInstance> InfrastructureObjects
        {
            get { return m_infraObjects ?? (m_infraObjects = new SMCollection<SMScopedInstance>()); }
            internal set { m_infraObjects = value; }
        }

        [DataMember]
        public SMCollection<ISMContextScope> RootScopes 
        {
            get { return m_rootScopes ?? (m_rootScopes = new SMCollection<ISMContextScope>()); }
            internal set { m_rootScopes = value; } 
        }

        [DataMember]
        public SMCollection<SMQuery> RootQueries 
        {
            get { return m_rootQueries ?? (m_rootQueries = new SMCollection<SMQuery>()); }
            internal set { m_rootQueries = value; }
        }

        [DataMember]
        public SMCollection<SMQuery> InfraQueries 
        {
            get { return m_infraQueries ?? (m_infraQueries = new SMCollection<SMQuery>()); }
            internal set { m_infraQueries = value; }
        }

        [DataMember]
        public string ViewName { get; set; }

        /// <summary>
        /// The base collections are cleared first. Every collection is then cleared through its
        /// property rather than its field, so a null field is replaced by an empty collection
        /// instead of throwing.
        /// </summary>
        protected override void ClearCollections()
        {
            base.ClearCollections();
            AllConnections.Clear();
            AllScopes.Clear();
            RootScopes.Clear();
            RootQueries.Clear();
            InfraQueries.Clear();
            RootObjects.Clear();
            InfrastructureObjects.Clear();
        }
    }
}
