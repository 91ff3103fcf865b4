// Stand-in for the CYVIVEX kernel (the host program this library talks to, which cannot be had here):
// the environment holding all objects in memory, its bootstrap of system objects, lookups, languages,
// class lists and the logging, performance and comparison helpers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using CYVIVEX.Content;
using CYVIVEX.Content.ACM;
using CYVIVEX.Display;
using CYVIVEX.Interface;
using CYVIVEX.Kernel.Classification;

namespace CYVIVEX.Kernel
{
    /// <summary>
    /// An in-memory kernel environment: every object is registered when created, found by UID and by name,
    /// and removed when it is saved after being deleted. A new environment holds the system meta classes and
    /// relationships named by <see cref="SystemObjects"/>.
    /// </summary>
    public class CYVIVEXEnvironment
    {
        /// <summary>
        /// Name and declared value type of each system property; a link to another object is declared as BaseClass.
        /// </summary>
        private static readonly (SystemStrings Id, string Name, Type Type)[] s_systemStrings =
        {
            (SystemStrings.ORDER_ID, "ORDER_ID", typeof(int)),
            (SystemStrings.CHANGE_LOG, "CHANGE_LOG", typeof(bool)),
            (SystemStrings.PRIORITY, "PRIORITY", typeof(int)),
            (SystemStrings.LOCK_STATUS, "LOCK_STATUS", typeof(LockStatus)),
            (SystemStrings.ACM_VISIBILITY, "ACM_VISIBILITY", typeof(ACMVisibility)),
            (SystemStrings.isSaveable, "isSaveable", typeof(bool)),
            (SystemStrings.FORMAT_STRING, "FORMAT_STRING", typeof(string)),
            (SystemStrings.STRING_LEN, "STRING_LEN", typeof(int)),
            (SystemStrings.MultiLanguage, "MultiLanguage", typeof(bool)),
            (SystemStrings.SelectiveList, "SelectiveList", typeof(Guid)),
            (SystemStrings.Category, "Category", typeof(BaseClass)),
            (SystemStrings.Unit, "Unit", typeof(BaseClass)),
            (SystemStrings.Value, "Value", typeof(BaseClass)),
            (SystemStrings.OID_ProxyUpdateModes, "OID_ProxyUpdateModes", typeof(int)),
            (SystemStrings.OID_PropertyPerformUpdate, "OID_PropertyPerformUpdate", typeof(bool)),
            (SystemStrings.L_RELATION_TO_META_CLASS_LEFT, "L_RELATION_TO_META_CLASS_LEFT", typeof(BaseClass)),
            (SystemStrings.L_RELATION_TO_META_CLASS_RIGHT, "L_RELATION_TO_META_CLASS_RIGHT", typeof(BaseClass)),
            (SystemStrings.L_RELATION_TO_RELATIONDATAMETACLASS, "L_RELATION_TO_RELATIONDATAMETACLASS", typeof(BaseClass)),
            (SystemStrings.LINKOBJ___RELATION__RELATIONCARDINALITY, "LINKOBJ___RELATION__RELATIONCARDINALITY", typeof(BaseClass)),
        };

        private static readonly Dictionary<SystemStrings, string> s_systemStringNames = s_systemStrings.ToDictionary(s => s.Id, s => s.Name);
        private static readonly Dictionary<string, Type> s_systemStringTypes = s_systemStrings.ToDictionary(s => s.Name, s => s.Type);

        private readonly Dictionary<Guid, BaseClass> m_objects = new Dictionary<Guid, BaseClass>();
        private readonly List<BaseClass> m_objectOrder = new List<BaseClass>();
        private readonly List<RelationData> m_relations = new List<RelationData>();
        private readonly Dictionary<SystemObjects, BaseClass> m_systemObjects = new Dictionary<SystemObjects, BaseClass>();
        private readonly Dictionary<SystemStrings, SelectiveList> m_systemSelectiveLists = new Dictionary<SystemStrings, SelectiveList>();
        private readonly DataFactory m_dataFactory;
        private readonly LanguageManager m_languageManager;

        /// <summary>
        /// Creates an environment with the given languages (for descriptions by language) and the system objects.
        /// </summary>
        public CYVIVEXEnvironment(params string[] languageNames)
        {
            m_dataFactory = new DataFactory(this);
            m_languageManager = new LanguageManager(languageNames ?? new string[0]);
            Bootstrap();
        }

        #region store

        internal void Register(BaseClass obj)
        {
            BaseClass existing;
            if (m_objects.TryGetValue(obj.UID, out existing) && existing != obj)
            {
                if (!existing.IsDeleted)
                {
                    throw new InvalidOperationException("An object with UID " + obj.UID + " already exists.");
                }
                Remove(existing);
            }
            m_objects[obj.UID] = obj;
            m_objectOrder.Add(obj);
        }

        internal bool Contains(BaseClass obj)
        {
            BaseClass existing;
            return obj != null && m_objects.TryGetValue(obj.UID, out existing) && existing == obj;
        }

        internal BaseClass Find(Guid uid)
        {
            BaseClass result;
            return m_objects.TryGetValue(uid, out result) ? result : null;
        }

        /// <summary>
        /// Removes an object, the relations it takes part in and (for relation data) its relation.
        /// </summary>
        internal void Remove(BaseClass obj)
        {
            if (!Contains(obj))
            {
                return;
            }
            m_objects.Remove(obj.UID);
            m_objectOrder.Remove(obj);
            RelationData data = obj as RelationData;
            if (data != null)
            {
                m_relations.Remove(data);
            }
            foreach (RelationData rd in m_relations.Where(r => r.Owner == obj || r.Child == obj || r.Relationship == obj).ToList())
            {
                Remove(rd);
            }
        }

        /// <summary>
        /// Snapshot of the live (not deleted) objects, in creation order.
        /// </summary>
        internal List<BaseClass> LiveObjects()
        {
            return m_objectOrder.Where(o => !o.IsDeleted).ToList();
        }

        internal List<RelationData> Relations()
        {
            return new List<RelationData>(m_relations);
        }

        internal RelationData AddRelationData(RelationalObject owner, Relationship relationship, RelationalObject child)
        {
            var data = new RelationData();
            data.Initialize(this, relationship.DataMetaClass ?? GetSystemMetaClass(SystemObjects.COMBINING_RELATION), Guid.NewGuid());
            data.Connect(owner, relationship, child);
            m_relations.Add(data);
            return data;
        }

        #endregion

        #region system objects and strings

        public bool TryGetCustomizedSystemObject<T>(SystemObjects id, out T obj) where T : BaseClass
        {
            BaseClass found;
            m_systemObjects.TryGetValue(id, out found);
            obj = found as T;
            return obj != null;
        }

        public MetaClass GetSystemMetaClass(SystemObjects id)
        {
            MetaClass result;
            TryGetCustomizedSystemObject(id, out result);
            return result;
        }

        public Relationship GetSystemRelation(SystemObjects id)
        {
            Relationship result;
            TryGetCustomizedSystemObject(id, out result);
            return result;
        }

        public bool TryGetSystemString(SystemStrings id, out string value)
        {
            return s_systemStringNames.TryGetValue(id, out value);
        }

        internal string SystemStringName(SystemStrings id)
        {
            string name;
            return s_systemStringNames.TryGetValue(id, out name) ? name : id.ToString();
        }

        internal Type SystemStringType(string name)
        {
            Type type;
            return name != null && s_systemStringTypes.TryGetValue(name, out type) ? type : null;
        }

        internal SelectiveList SystemSelectiveList(SystemStrings id)
        {
            SelectiveList list;
            return m_systemSelectiveLists.TryGetValue(id, out list) ? list : null;
        }

        internal MetaClass DisplayDataClass { get; private set; }

        internal MetaClass DisplayDataMetaClassClass { get; private set; }

        internal Relationship ClassificationRelation { get; private set; }

        internal Guid RootClassificationUID { get; private set; }

        #endregion

        public DataFactory CYVIVEXDataFactory()
        {
            return m_dataFactory;
        }

        public LanguageManager LanguageManager
        {
            get { return m_languageManager; }
        }

        /// <summary>
        /// Classifications provided from outside the store; this environment has none injected.
        /// </summary>
        public IEnumerable<MetaClass> InjectedClassifications()
        {
            return new List<MetaClass>();
        }

        /// <summary>
        /// Selective lists provided from outside the store; this environment has none injected.
        /// </summary>
        public IEnumerable<SelectiveList> InjectedSelectiveLists()
        {
            return new List<SelectiveList>();
        }

        #region bootstrap

        private void Bootstrap()
        {
            // the class of all classes is its own class
            var metaClass = new SystemDesignMetaClass();
            metaClass.Initialize(this, null, Guid.NewGuid());
            metaClass.SetMetaClass(metaClass);
            metaClass.RuntimeType = typeof(MetaClass);
            MetaClass baseClass = SystemClass(metaClass, "BASECLASS", typeof(ContentClass), null, SystemObjects.BASECLASS);
            metaClass.Inheritance = baseClass;
            SetUpSystemObject(metaClass, "META_CLASS", SystemObjects.META_CLASS);

            SystemClass(metaClass, "DESIGN_META_CLASS", typeof(MetaClass), metaClass, SystemObjects.DESIGN_META_CLASS);
            MetaClass metaProxy = SystemClass(metaClass, "META_PROXY", typeof(MetaProxy), metaClass, SystemObjects.META_PROXY);
            SystemClass(metaProxy, "META_PROXY_BASE", null, baseClass, SystemObjects.META_PROXY_BASE);
            MetaClass metaProperty = SystemClass(metaClass, "META_PROPERTY", typeof(MetaProperty), baseClass, SystemObjects.META_PROPERTY);
            SystemClass(metaClass, "DESIGN_META_PROPERTY", typeof(MetaProperty), metaProperty, SystemObjects.DESIGN_META_PROPERTY);
            MetaClass proxyProperty = SystemClass(metaClass, "PROXY_PROPERTY", typeof(MetaProxyProperty), metaProperty, SystemObjects.OID_ProxyProperty);
            SystemClass(metaClass, "RELATIONSHIP", typeof(Relationship), baseClass, SystemObjects.RELATIONSHIP);
            SystemClass(metaClass, "COMBINING_RELATION", typeof(RelationData), baseClass, SystemObjects.COMBINING_RELATION);
            MetaClass context = SystemClass(metaClass, "CONTEXT", typeof(Context), baseClass, SystemObjects.CONTEXT);
            MetaClass application = SystemClass(metaClass, "APPLICATION", typeof(ApplicationContext), baseClass, SystemObjects.APPLICATION);
            MetaClass view = SystemClass(metaClass, "VIEW", typeof(View), baseClass, SystemObjects.VIEW);
            SystemClass(metaClass, "RELATION_VIEW_ITEM", typeof(RelationViewItem), baseClass, SystemObjects.MC___METACLASS__RELATIONVIEWITEM);
            SystemClass(metaClass, "REFERENCE_VIEW_ITEM", typeof(ReferenceViewItem), baseClass, SystemObjects.MC___METACLASS__REFERENCEVIEWITEM);
            MetaClass metaClassScope = SystemClass(metaClass, "METACLASS_SCOPE", typeof(MetaClassScope), baseClass, SystemObjects.METACLASS_SCOPE);
            MetaClass queryScope = SystemClass(metaClass, "QUERY_SCOPE", typeof(QueryScope), baseClass, SystemObjects.QUERY_SCOPE);
            MetaClass query = SystemClass(metaClass, "QUERY", typeof(Query), baseClass, SystemObjects.QUERY);
            MetaClass queryItem = SystemClass(metaClass, "QUERY_ITEM", typeof(QueryItem), baseClass, SystemObjects.QUERY_ITEM);
            SystemClass(metaClass, "REFERENCE", typeof(Reference), baseClass, SystemObjects.REFERENCE);
            MetaClass selectiveList = SystemClass(metaClass, "SELECTIVE_LIST", typeof(SelectiveList), baseClass, SystemObjects.SELECTIVE_LIST);
            MetaClass selectiveItem = SystemClass(metaClass, "SELECTIVE_ITEM", typeof(SelectiveItem), baseClass, SystemObjects.SelectiveListItem);
            SystemClass(metaClass, "UNIT", typeof(Unit), baseClass, SystemObjects.UNIT);
            SystemClass(metaClass, "UNIT_ITEM", typeof(UnitItem), baseClass, SystemObjects.UnitItems);
            SystemClass(metaClass, "WORKFLOW", typeof(Workflow), baseClass, SystemObjects.WORKFLOW);
            SystemClass(metaClass, "ANY_TO_ANY", null, baseClass, SystemObjects.MC___EDTON_ANYTOANY);
            DisplayDataClass = SystemClass(metaClass, "DISPLAY_DATA", typeof(DisplayData), baseClass);
            DisplayDataMetaClassClass = SystemClass(metaClass, "DISPLAY_DATA_METACLASS", typeof(DisplayDataMetaClass), DisplayDataClass);

            SystemRelation("METACLASS_METAPROPERTIES", metaClass, metaProperty, SystemObjects.OID_Types_Properties);
            SystemRelation("SCOPE_METAPROPERTIES", metaClassScope, metaProperty, SystemObjects.MetaProperty);
            SystemRelation("SCOPE_CLASSIFICATIONS", metaClassScope, metaClass, SystemObjects.ContextClassificationInterfaceScope);
            SystemRelation("QUERYSCOPE_METAPROPERTIES", queryScope, metaProperty, SystemObjects.scopedQuery2MetaProperty);
            SystemRelation("CONTEXT_SCOPES", context, baseClass, SystemObjects.ContextScope);
            SystemRelation("CONTEXT_INFRASTRUCTURE_OBJECTS", context, baseClass, SystemObjects.MC___RELATION__CONTEXTSCOPE_INFRASTRUCTURE_OBJECT);
            SystemRelation("CONTEXT_INFRASTRUCTURE_QUERIES", context, query, SystemObjects.MC___RELATION__CONTEXTSCOPE_INFRASTRUCTURE_QUERY);
            SystemRelation("APPLICATION_CONTEXTS", application, context, SystemObjects.RELATIONSHIP_APPLICATIONCONTEXT2COMMONCONTEXTLISTSOURCE);
            SystemRelation("VIEW_ITEMS", view, baseClass, SystemObjects.MC___RELATION__RIGIDVIEW_IMPLEMENTS_VIEWITEM);
            SystemRelation("VIEW_ROOT_OBJECTS", view, baseClass, SystemObjects.MC___RELATION__RIGIDVIEW_LOGICALROOT_OBJECT);
            SystemRelation("VIEW_ROOT_QUERIES", view, query, SystemObjects.MC___RELATION__RIGIDVIEW_ROOTQUERY_QUERY);
            SystemRelation("QUERY_ITEMS", query, queryItem, SystemObjects.RELQUERYITEM);
            SystemRelation("SELECTIVE_LIST_ITEMS", selectiveList, selectiveItem, SystemObjects.R_SelectiveListHasItems);
            SystemRelation("PROXY_PROPERTIES", metaProxy, proxyProperty, SystemObjects.RELPROPERTIES);
            ClassificationRelation = SystemRelation("CLASSIFICATIONS", metaClass, metaClass);

            // the root of all classifications; new RootClassification(env) objects stand for it
            RootClassificationUID = Guid.NewGuid();
            var root = new RootClassification(this);
            Register(root);
            root.Inheritance = baseClass;
            root.ClassType = MetaClassTypes.CLASSIFICATION;
            SetUpSystemObject(root, "ROOT_CLASSIFICATION");

            // the categories a meta property may be given
            var categories = new SystemSelectiveList();
            categories.Initialize(this, selectiveList, Guid.NewGuid());
            categories.Type = (int)PropertyTypes.Value;
            SetUpSystemObject(categories, "CATEGORY");
            m_systemSelectiveLists[SystemStrings.Category] = categories;
        }

        private MetaClass SystemClass(MetaClass metaClass, string name, Type runtimeType, MetaClass inheritance, params SystemObjects[] ids)
        {
            MetaClass mc = metaClass.RuntimeType == typeof(MetaProxy) ? new MetaProxy() : new SystemDesignMetaClass();
            mc.Initialize(this, metaClass, Guid.NewGuid());
            mc.RuntimeType = runtimeType;
            mc.Inheritance = inheritance;
            SetUpSystemObject(mc, name, ids);
            return mc;
        }

        private Relationship SystemRelation(string name, MetaClass left, MetaClass right, params SystemObjects[] ids)
        {
            var rel = new Relationship();
            rel.Initialize(this, GetSystemMetaClass(SystemObjects.RELATIONSHIP), Guid.NewGuid());
            rel.SetLinkedObject(SystemStrings.L_RELATION_TO_META_CLASS_LEFT, left);
            rel.SetLinkedObject(SystemStrings.L_RELATION_TO_META_CLASS_RIGHT, right);
            rel.SetLinkedObject(SystemStrings.L_RELATION_TO_RELATIONDATAMETACLASS, GetSystemMetaClass(SystemObjects.COMBINING_RELATION));
            SetUpSystemObject(rel, name, ids);
            return rel;
        }

        private void SetUpSystemObject(BaseClass obj, string name, params SystemObjects[] ids)
        {
            obj.Name = name;
            obj.Namespace = "SYSTEM";
            obj.MarkAsSystemObject();
            foreach (SystemObjects id in ids)
            {
                m_systemObjects[id] = obj;
            }
            obj.Save();
        }

        #endregion
    }

    /// <summary>
    /// Object look-ups over the environment's store.
    /// </summary>
    public class DataFactory
    {
        private readonly CYVIVEXEnvironment m_environment;

        internal DataFactory(CYVIVEXEnvironment environment)
        {
            m_environment = environment;
        }

        /// <summary>
        /// The object with that UID if its class is the given class or a derivate of it (any class if none is given).
        /// </summary>
        public BaseClass GetBaseObject(MetaClass mc, Guid uid)
        {
            BaseClass obj = m_environment.Find(uid);
            if (obj == null || (mc != null && (obj.MetaClass == null || !obj.MetaClass.IsDerivateOf(mc))))
            {
                return null;
            }
            return obj;
        }

        public Relationship Relation(Guid uid)
        {
            return m_environment.Find(uid) as Relationship;
        }

        public MetaClass MetaClass(Guid uid)
        {
            return m_environment.Find(uid) as MetaClass;
        }

        /// <summary>
        /// All relationships that have the class as left or right target type.
        /// </summary>
        public CYVIVEXClassList<Relationship> RelationsByMetaClass(MetaClass mc)
        {
            return new CYVIVEXClassList<Relationship>(m_environment.LiveObjects().OfType<Relationship>()
                .Where(r => mc != null && (r.TargetTypeLeft == mc || r.TargetTypeRight == mc)));
        }
    }

    public class LanguageManager
    {
        private readonly List<Language> m_languages;

        internal LanguageManager(IEnumerable<string> languageNames)
        {
            m_languages = languageNames.Select(n => new Language(n)).ToList();
        }

        public CYVIVEXClassList<Language> Languages
        {
            get { return new CYVIVEXClassList<Language>(m_languages); }
        }

        public bool TryGetLanguageIndex(string languageName, out int index)
        {
            index = m_languages.FindIndex(l => string.Equals(l.Name, languageName, StringComparison.OrdinalIgnoreCase));
            return index >= 0;
        }
    }

    public class Language
    {
        internal Language(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class CYVIVEXClassList<T> : List<T>
    {
        public CYVIVEXClassList()
        {
        }

        public CYVIVEXClassList(IEnumerable<T> items) : base(items)
        {
        }
    }

    public static class CYVIVEXClassListExtensions
    {
        public static List<ContentClass> ConvertToContents(this CYVIVEXClassList<RelationalObject> list)
        {
            return list.OfType<ContentClass>().ToList();
        }
    }

    /// <summary>
    /// Kernel logging; here a sink that only writes to the debug output.
    /// </summary>
    public static class CYVIVEXKernel
    {
        public static void LogDebugOutput(MethodBase method, int level, string message, object sender)
        {
            Debug.WriteLine((method != null ? method.Name + ": " : "") + message);
        }
    }

    public static class DataComparationUtil
    {
        /// <summary>
        /// Compares two values, numbers by their value whatever their type.
        /// </summary>
        public static new bool Equals(object a, object b)
        {
            if (object.Equals(a, b))
            {
                return true;
            }
            if (IsNumber(a) && IsNumber(b))
            {
                return Convert.ToDecimal(a, CultureInfo.InvariantCulture) == Convert.ToDecimal(b, CultureInfo.InvariantCulture);
            }
            return false;
        }

        private static bool IsNumber(object value)
        {
            return value is int || value is long || value is short || value is byte || value is double || value is float || value is decimal;
        }
    }

    /// <summary>
    /// Timing of kernel operations; tracking is off.
    /// </summary>
    public class PerformanceTracker
    {
        private static readonly PerformanceTracker s_instance = new PerformanceTracker();

        public static PerformanceTracker Instance
        {
            get { return s_instance; }
        }

        public bool Track
        {
            get { return false; }
        }

        public PerformanceEntry CreatePerformanceEntry(string category, string name)
        {
            return new PerformanceEntry();
        }

        public class PerformanceEntry
        {
            private readonly Stopwatch m_watch = new Stopwatch();

            internal PerformanceEntry()
            {
            }

            public void StartTracking()
            {
                m_watch.Restart();
            }

            public void FinishTracking()
            {
                m_watch.Stop();
            }
        }
    }
}
