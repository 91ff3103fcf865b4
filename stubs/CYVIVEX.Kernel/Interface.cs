// Stand-in for the CYVIVEX kernel (the host program this library talks to, which cannot be had here):
// meta proxies, which map a meta class to an external system, and their proxy properties.
using System.Collections.Generic;
using System.Linq;
using CYVIVEX.Kernel;

namespace CYVIVEX.Interface
{
    /// <summary>
    /// A meta class that maps a target class; its proxy properties are related to it, each relation naming
    /// the target property and how the value is exchanged.
    /// </summary>
    public class MetaProxy : MetaClass
    {
        private const string TARGETTYPE = "TARGETTYPE";
        private const string EXTERNALKEY = "EXTERNALKEY";

        public MetaClass TargetType
        {
            get { return GetLinkedObject(TARGETTYPE) as MetaClass; }
            set { SetLinkedObject(TARGETTYPE, value); }
        }

        public string ExternalKey
        {
            get { return GetValue<string>(EXTERNALKEY, null); }
            set { SetStoredValue(EXTERNALKEY, value); }
        }

        /// <summary>
        /// One entry per proxy property of this proxy and, if asked for, of the proxies it derives from.
        /// </summary>
        public List<ProxyPropertyImportInformation> FullProxyImportInformation(bool includeInherited)
        {
            Relationship proxyPropertiesRelation = Environment.GetSystemRelation(SystemObjects.RELPROPERTIES);
            var result = new List<ProxyPropertyImportInformation>();
            var visited = new List<MetaProxy>();
            for (MetaProxy proxy = this; proxy != null && !visited.Contains(proxy); proxy = includeInherited ? proxy.Inheritance as MetaProxy : null)
            {
                visited.Add(proxy);
                foreach (MetaProperty property in proxy.RelatesTo(proxyPropertiesRelation).OfType<MetaProperty>())
                {
                    result.Add(new ProxyPropertyImportInformation(property, proxy.GetRelationDataObject(proxyPropertiesRelation, property)));
                }
            }
            return result;
        }
    }

    public class MetaProxyProperty : MetaProperty
    {
        private const string EXTERNALKEY = "EXTERNALKEY";

        public string ExternalKey
        {
            get { return GetValue<string>(EXTERNALKEY, null); }
            set { SetStoredValue(EXTERNALKEY, value); }
        }
    }

    /// <summary>
    /// How a proxy property is imported, read from the proxy property and its relation to the proxy.
    /// </summary>
    public class ProxyPropertyImportInformation
    {
        private readonly RelationData m_relation;

        internal ProxyPropertyImportInformation(MetaProperty metaProperty, RelationData relation)
        {
            MetaProperty = metaProperty;
            m_relation = relation;
        }

        public MetaProperty MetaProperty { get; }

        /// <summary>
        /// Name of the target class's property, linked by the system property Value of the relation.
        /// </summary>
        public string TargetPropertyname
        {
            get { return (ReadRelationValue(SystemStrings.Value) as MetaProperty)?.Name; }
        }

        public ProxyUpdateModes UpdateMode
        {
            get { return (ProxyUpdateModes)((int?)ReadRelationValue(SystemStrings.OID_ProxyUpdateModes) ?? (int)ProxyUpdateModes.Both); }
        }

        public string ExternalID
        {
            get { return (MetaProperty as MetaProxyProperty)?.ExternalKey; }
        }

        public bool IsExternalPK
        {
            get { return (bool?)ReadRelationValue(SystemStrings.OID_PropertyPerformUpdate) ?? false; }
        }

        /// <summary>
        /// A proxy property with a reference is imported as a reference to the referenced proxy.
        /// </summary>
        public bool ImportAsReference
        {
            get { return MetaProperty.MetaReference != null; }
        }

        private object ReadRelationValue(SystemStrings id)
        {
            object value = null;
            m_relation?.TryGetValue(id, out value);
            return value;
        }
    }
}
