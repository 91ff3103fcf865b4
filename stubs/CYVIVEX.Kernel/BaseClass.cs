// Stand-in for the CYVIVEX kernel (the host program this library talks to, which cannot be had here):
// the root of all kernel objects with its value store, properties, relations and relation data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CYVIVEX.Display;

namespace CYVIVEX.Kernel
{
    /// <summary>
    /// A kernel object: identity, class, values by property name (system values, property values and links),
    /// indexed values, descriptions by language and its own display data. It lives in its environment from creation on.
    /// </summary>
    public class BaseClass
    {
        internal const string NAME = "NAME";
        internal const string NAMESPACE = "NAMESPACE";
        internal const string DESCR = "DESCR";
        internal const string DISPLAYDATA = "DISPLAYDATA";

        /// <summary>
        /// A stored reference to another object, resolved through the environment when read.
        /// </summary>
        private sealed class Link
        {
            public Link(Guid uid)
            {
                UID = uid;
            }

            public Guid UID { get; }
        }

        private CYVIVEXEnvironment m_environment;
        private MetaClass m_metaClass;
        private Guid m_uid;
        private bool m_isDeleted;
        private bool m_isSaved;
        private bool m_isSystemObject;
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
        private readonly Dictionary<string, SortedDictionary<int, object>> m_indexedValues = new Dictionary<string, SortedDictionary<int, object>>();
        private readonly Dictionary<int, string> m_descriptions = new Dictionary<int, string>();

        #region identity

        internal void Initialize(CYVIVEXEnvironment environment, MetaClass metaClass, Guid uid, bool register = true)
        {
            m_environment = environment;
            m_metaClass = metaClass;
            m_uid = uid == Guid.Empty ? Guid.NewGuid() : uid;
            if (register)
            {
                environment.Register(this);
            }
        }

        internal void SetMetaClass(MetaClass metaClass)
        {
            m_metaClass = metaClass;
        }

        internal void MarkAsSystemObject()
        {
            m_isSystemObject = true;
        }

        internal CYVIVEXEnvironment Environment
        {
            get { return m_environment; }
        }

        public Guid UID
        {
            get { return m_uid; }
        }

        public MetaClass MetaClass
        {
            get { return m_metaClass; }
        }

        public bool IsSystemObject
        {
            get { return m_isSystemObject; }
        }

        public bool IsDeleted
        {
            get { return m_isDeleted; }
        }

        public string Name
        {
            get { return GetValue<string>(NAME, null); }
            set { SetStoredValue(NAME, value); }
        }

        public string Namespace
        {
            get { return GetValue<string>(NAMESPACE, null); }
            set { SetStoredValue(NAMESPACE, value); }
        }

        public string Description
        {
            get { return GetValue<string>(DESCR, null); }
            set { SetStoredValue(DESCR, value); }
        }

        #endregion

        #region saving and deleting

        /// <summary>
        /// Commits the object; a deleted object is removed from the environment with its relations.
        /// Returns false if the object is no longer part of its environment.
        /// </summary>
        public bool Save()
        {
            if (m_environment == null || !m_environment.Contains(this))
            {
                return false;
            }
            OnSaving();
            if (m_isDeleted)
            {
                m_environment.Remove(this);
            }
            m_isSaved = true;
            return true;
        }

        public bool IsSaved()
        {
            return m_isSaved;
        }

        public void Delete()
        {
            m_isDeleted = true;
            m_isSaved = false;
        }

        /// <summary>
        /// Called before the object is committed.
        /// </summary>
        protected virtual void OnSaving()
        {
        }

        #endregion

        #region values

        internal object GetStoredValue(string name)
        {
            object value;
            TryGetValue(name, out value);
            return value;
        }

        internal T GetValue<T>(string name, T defaultValue)
        {
            object value = GetStoredValue(name);
            return value is T ? (T)value : defaultValue;
        }

        internal void SetStoredValue(string name, object value)
        {
            if (value == null)
            {
                m_values.Remove(name);
            }
            else
            {
                m_values[name] = value;
            }
            m_isSaved = false;
        }

        internal BaseClass GetLinkedObject(string name)
        {
            return GetStoredValue(name) as BaseClass;
        }

        internal bool HasLinkTo(BaseClass target)
        {
            return m_values.Values.OfType<Link>().Any(l => l.UID == target.UID);
        }

        public void SetLinkedObject(string propertyName, BaseClass target)
        {
            SetStoredValue(propertyName, target == null ? null : new Link(target.UID));
        }

        public void SetLinkedObject(SystemStrings id, BaseClass target)
        {
            SetLinkedObject(m_environment.SystemStringName(id), target);
        }

        public bool TryGetValue(string propertyName, out object value)
        {
            value = null;
            object stored;
            if (propertyName == null || !m_values.TryGetValue(propertyName, out stored))
            {
                return false;
            }
            value = Resolve(stored);
            return true;
        }

        public bool TryGetValue(SystemStrings id, out object value)
        {
            return TryGetValue(m_environment.SystemStringName(id), out value);
        }

        public bool TryGetValue(string propertyName, int index, out object value)
        {
            value = null;
            SortedDictionary<int, object> values;
            object stored;
            if (propertyName == null || !m_indexedValues.TryGetValue(propertyName, out values) || !values.TryGetValue(index, out stored))
            {
                return false;
            }
            value = Resolve(stored);
            return true;
        }

        public bool TrySetValue<T>(SystemStrings id, T value)
        {
            return TrySetValue(m_environment.SystemStringName(id), value);
        }

        public bool TrySetValue<T>(string propertyName, T value)
        {
            if (propertyName == null)
            {
                return false;
            }
            try
            {
                SetStoredValue(propertyName, Coerce(propertyName, value));
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes a property of the object's class (or a default or system property); throws for unknown names
        /// and for values that do not fit the property.
        /// </summary>
        public void SetValue(string propertyName, object value)
        {
            CheckKnownProperty(propertyName);
            SetStoredValue(propertyName, Coerce(propertyName, value));
        }

        public void SetValue(string propertyName, int index, object value)
        {
            CheckKnownProperty(propertyName);
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            SortedDictionary<int, object> values;
            if (!m_indexedValues.TryGetValue(propertyName, out values))
            {
                values = new SortedDictionary<int, object>();
                m_indexedValues[propertyName] = values;
            }
            values[index] = Coerce(propertyName, value);
            m_isSaved = false;
        }

        internal int IndexedValueCount(string propertyName)
        {
            SortedDictionary<int, object> values;
            return propertyName != null && m_indexedValues.TryGetValue(propertyName, out values) && values.Count > 0 ? values.Keys.Max() + 1 : 0;
        }

        private object Resolve(object stored)
        {
            Link link = stored as Link;
            return link != null ? m_environment.Find(link.UID) : stored;
        }

        private void CheckKnownProperty(string propertyName)
        {
            BaseProperty property;
            if (!TryGetProperty(propertyName, out property) && m_environment.SystemStringType(propertyName) == null)
            {
                throw new ArgumentException("Unknown property '" + propertyName + "' on " + Name, nameof(propertyName));
            }
        }

        /// <summary>
        /// Converts a value to the type declared for the property: the system property's type, a link for
        /// reference properties of the class, else the value as given.
        /// </summary>
        private object Coerce(string propertyName, object value)
        {
            if (value == null)
            {
                return null;
            }
            Type declared = m_environment.SystemStringType(propertyName);
            if (declared == null)
            {
                MetaProperty mp = m_metaClass?.GetMetaProperty(propertyName);
                if (mp != null && mp.PropertyType == PropertyTypes.Reference)
                {
                    declared = typeof(BaseClass);
                }
            }
            if (declared == null)
            {
                return value;
            }
            if (declared == typeof(BaseClass))
            {
                if (value is BaseClass)
                {
                    return new Link(((BaseClass)value).UID);
                }
                return new Link(value is Guid ? (Guid)value : Guid.Parse(value.ToString()));
            }
            if (declared.IsInstanceOfType(value))
            {
                return value;
            }
            if (declared.IsEnum)
            {
                return value is string ? Enum.Parse(declared, (string)value) : Enum.ToObject(declared, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (declared == typeof(Guid))
            {
                return Guid.Parse(value.ToString());
            }
            return Convert.ChangeType(value, declared, CultureInfo.InvariantCulture);
        }

        #endregion

        #region properties

        /// <summary>
        /// One property per meta property of the object's class (own and inherited).
        /// </summary>
        public List<BaseProperty> Properties
        {
            get
            {
                var result = new List<BaseProperty>();
                if (m_metaClass != null)
                {
                    foreach (MetaProperty mp in m_metaClass.AllMetaProperties)
                    {
                        result.Add(new BaseProperty(this, mp, mp.Name, mp.SelectiveList));
                    }
                }
                return result;
            }
        }

        public bool TryGetProperty(string propertyName, out BaseProperty property)
        {
            property = null;
            if (propertyName == NAME || propertyName == NAMESPACE || propertyName == DESCR)
            {
                property = new BaseProperty(this, null, propertyName, null);
            }
            else if (propertyName != null)
            {
                property = Properties.Find(p => p.Name == propertyName);
            }
            return property != null;
        }

        /// <summary>
        /// Describes a system property of the object; its selective items are the values it allows (if any).
        /// </summary>
        public bool TryGetSystemProperty(SystemStrings id, out BaseProperty property)
        {
            property = new BaseProperty(this, null, m_environment.SystemStringName(id), m_environment.SystemSelectiveList(id));
            return true;
        }

        #endregion

        #region descriptions and display data

        public void SetInternationalDescription(int languageIndex, string text)
        {
            if (languageIndex < 0 || languageIndex >= m_environment.LanguageManager.Languages.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(languageIndex));
            }
            m_descriptions[languageIndex] = text;
            m_isSaved = false;
        }

        public string InternationalDescription(int languageIndex)
        {
            string text;
            return m_descriptions.TryGetValue(languageIndex, out text) ? text : null;
        }

        /// <summary>
        /// The object's own display data, else the one of its class.
        /// </summary>
        public DisplayData DisplayData
        {
            get { return EffectiveDisplayData(); }
        }

        internal virtual DisplayData EffectiveDisplayData()
        {
            return (GetLinkedObject(DISPLAYDATA) as DisplayData) ?? m_metaClass?.EffectiveDisplayData();
        }

        internal virtual MetaClass OwnDisplayDataClass()
        {
            return m_environment.DisplayDataClass;
        }

        public DisplayData GetOrCreateOwnDisplayData(string namePrefix)
        {
            DisplayData own = GetLinkedObject(DISPLAYDATA) as DisplayData;
            if (own == null)
            {
                own = (DisplayData)OwnDisplayDataClass().CreateNewInstance();
                own.Name = namePrefix + Name;
                own.Namespace = Namespace;
                SetLinkedObject(DISPLAYDATA, own);
            }
            return own;
        }

        #endregion
    }

    /// <summary>
    /// A property of an object: defined by a meta property (or a default/system property).
    /// </summary>
    public class BaseProperty
    {
        private readonly string m_name;
        private readonly SelectiveList m_selectiveList;

        internal BaseProperty(BaseClass owner, MetaProperty metaProperty, string name, SelectiveList selectiveList)
        {
            Owner = owner;
            MetaProperty = metaProperty;
            m_name = name;
            m_selectiveList = selectiveList;
        }

        public BaseClass Owner { get; }

        public MetaProperty MetaProperty { get; }

        public string Name
        {
            get { return m_name ?? MetaProperty?.Name; }
        }

        public string Description
        {
            get { return MetaProperty?.Description; }
        }

        public PropertyTypes PropertyType
        {
            get { return MetaProperty != null ? MetaProperty.PropertyType : PropertyTypes.Value; }
        }

        /// <summary>
        /// Number of indexed values stored on the owner.
        /// </summary>
        public int MaxIndex
        {
            get { return Owner.IndexedValueCount(Name); }
        }

        public CYVIVEXClassList<SelectiveItem> SelectiveItems
        {
            get
            {
                var items = m_selectiveList != null ? m_selectiveList.Items().OfType<SelectiveItem>() : Enumerable.Empty<SelectiveItem>();
                return new CYVIVEXClassList<SelectiveItem>(items);
            }
        }
    }

    /// <summary>
    /// An object that takes part in relations. All lists handed out are snapshots.
    /// </summary>
    public class RelationalObject : BaseClass
    {
        public void AddRelation(Relationship relation, RelationalObject other)
        {
            if (relation != null && other != null && GetRelationDataObject(relation, other) == null)
            {
                Environment.AddRelationData(this, relation, other);
            }
        }

        public void RemoveRelation(Relationship relation, RelationalObject other)
        {
            RelationData data = GetRelationDataObject(relation, other);
            if (data != null)
            {
                Environment.Remove(data);
            }
        }

        public RelationData GetRelationDataObject(Relationship relation, RelationalObject other)
        {
            if (relation == null || other == null)
            {
                return null;
            }
            return Environment.Relations().Find(rd => rd.Owner == this && rd.Relationship == relation && rd.Child == other);
        }

        public CYVIVEXClassList<RelationalObject> RelatesTo(Relationship relation)
        {
            return new CYVIVEXClassList<RelationalObject>(Environment.Relations()
                .Where(rd => relation != null && rd.Owner == this && rd.Relationship == relation)
                .Select(rd => rd.Child));
        }

        public CYVIVEXClassList<RelationalObject> RelatesTo(SystemObjects relation)
        {
            return RelatesTo(Environment.GetSystemRelation(relation));
        }

        public CYVIVEXClassList<RelationalObject> RelatesFrom(Relationship relation)
        {
            return new CYVIVEXClassList<RelationalObject>(Environment.Relations()
                .Where(rd => relation != null && rd.Child == this && rd.Relationship == relation)
                .Select(rd => rd.Owner));
        }
    }

    /// <summary>
    /// One relation between an owner and a child along a relationship, with values of its own.
    /// </summary>
    public class RelationData : BaseClass
    {
        internal void Connect(RelationalObject owner, Relationship relationship, RelationalObject child)
        {
            Owner = owner;
            Relationship = relationship;
            Child = child;
        }

        public RelationalObject Owner { get; private set; }

        public RelationalObject Child { get; private set; }

        public Relationship Relationship { get; private set; }
    }
}
