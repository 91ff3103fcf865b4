// Stand-in for the CYVIVEX kernel (the host program this library talks to, which cannot be had here):
// the meta model: meta classes, meta properties, relationships, references and classifications.
// Every typed view is computed from the object's stored values, links and relations.
using System;
using System.Collections.Generic;
using System.Linq;
using CYVIVEX.Content;
using CYVIVEX.Display;

namespace CYVIVEX.Kernel
{
    /// <summary>
    /// A class of kernel objects. Its instances are objects whose class is it or one of its derivates.
    /// </summary>
    public class MetaClass : RelationalObject
    {
        private const string INHERITANCE = "INHERITANCE";
        private const string CLASSTYPE = "CLASSTYPE";

        /// <summary>
        /// CLR type of the instances of this class; unset for classes that are not system classes.
        /// </summary>
        internal Type RuntimeType { get; set; }

        public MetaClass Inheritance
        {
            get { return GetLinkedObject(INHERITANCE) as MetaClass; }
            set { SetLinkedObject(INHERITANCE, value); }
        }

        public MetaClass InheritOwner
        {
            get { return Inheritance; }
        }

        public MetaClassTypes ClassType
        {
            get { return GetValue(CLASSTYPE, MetaClassTypes.STRUCTURE); }
            set { SetStoredValue(CLASSTYPE, value); }
        }

        /// <summary>
        /// The class type this class gets from its parent class.
        /// </summary>
        public MetaClassTypes InheritedClassType
        {
            get { return Inheritance != null ? Inheritance.ClassType : MetaClassTypes.STRUCTURE; }
        }

        /// <summary>
        /// This class and its ancestors, nearest first.
        /// </summary>
        internal List<MetaClass> Ancestry()
        {
            var result = new List<MetaClass>();
            for (MetaClass mc = this; mc != null && !result.Contains(mc); mc = mc.Inheritance)
            {
                result.Add(mc);
            }
            return result;
        }

        public bool IsDerivateOf(MetaClass other)
        {
            return other != null && Ancestry().Contains(other);
        }

        public List<MetaClass> Derivates()
        {
            return Environment.LiveObjects().OfType<MetaClass>().Where(mc => mc.Inheritance == this).ToList();
        }

        #region instances

        public CYVIVEXClassList<RelationalObject> Instances()
        {
            return new CYVIVEXClassList<RelationalObject>(Environment.LiveObjects().OfType<RelationalObject>()
                .Where(o => o.MetaClass != null && o.MetaClass.IsDerivateOf(this)));
        }

        /// <summary>
        /// The instances with the given name; no name finds nothing.
        /// </summary>
        public CYVIVEXClassList<RelationalObject> AllInstances(string name)
        {
            return new CYVIVEXClassList<RelationalObject>(name == null ? Enumerable.Empty<RelationalObject>() : Instances().Where(o => o.Name == name));
        }

        public RelationalObject CreateNewInstance()
        {
            return CreateNewInstance(Guid.NewGuid());
        }

        public RelationalObject CreateNewInstance(Guid uid)
        {
            Type type = GetRuntimeType() ?? GetSystemRuntimeType() ?? typeof(ContentClass);
            var instance = (RelationalObject)Activator.CreateInstance(type, true);
            instance.Initialize(Environment, this, uid);
            return instance;
        }

        /// <summary>
        /// A new class derived from this one, of the same class as this one.
        /// </summary>
        public MetaClass CreateNewDerivate(Guid uid)
        {
            var derivate = (MetaClass)this.MetaClass.CreateNewInstance(uid);
            derivate.Inheritance = this;
            return derivate;
        }

        /// <summary>
        /// Objects of the given class (any class if none is given) that link to this class.
        /// </summary>
        public CYVIVEXClassList<BaseClass> ReferencedByObjects(MetaClass referencingMetaClass)
        {
            return new CYVIVEXClassList<BaseClass>(Environment.LiveObjects()
                .Where(o => (referencingMetaClass == null || (o.MetaClass != null && o.MetaClass.IsDerivateOf(referencingMetaClass))) && o.HasLinkTo(this)));
        }

        public Type GetRuntimeType()
        {
            return RuntimeType;
        }

        public Type GetSystemRuntimeType()
        {
            return Ancestry().Select(mc => mc.RuntimeType).FirstOrDefault(t => t != null);
        }

        public string NativeRuntimeTypeName
        {
            get { return (GetRuntimeType() ?? GetSystemRuntimeType())?.FullName; }
        }

        #endregion

        #region meta properties, classifications and relations

        private Relationship MetaPropertiesRelation
        {
            get { return Environment.GetSystemRelation(SystemObjects.OID_Types_Properties); }
        }

        public List<MetaProperty> MetaProperties
        {
            get { return RelatesTo(MetaPropertiesRelation).OfType<MetaProperty>().ToList(); }
        }

        /// <summary>
        /// The meta properties of the ancestors, root first.
        /// </summary>
        public List<MetaProperty> InheritedMetaProperties
        {
            get { return Ancestry().Skip(1).Reverse().SelectMany(mc => mc.MetaProperties).ToList(); }
        }

        public List<MetaProperty> AllMetaProperties
        {
            get { return InheritedMetaProperties.Concat(MetaProperties).ToList(); }
        }

        public MetaProperty GetMetaProperty(string name)
        {
            return AllMetaProperties.Find(mp => mp.Name == name);
        }

        public void AddMetaProperty(MetaProperty mp)
        {
            AddRelation(MetaPropertiesRelation, mp);
        }

        public void RemoveMetaProperty(MetaProperty mp)
        {
            RemoveRelation(MetaPropertiesRelation, mp);
        }

        public List<MetaClass> ClassificationInterfaces
        {
            get { return RelatesTo(Environment.ClassificationRelation).OfType<MetaClass>().ToList(); }
        }

        public void AddClassification(MetaClass classification)
        {
            AddRelation(Environment.ClassificationRelation, classification);
        }

        public void RemoveClassification(MetaClass classification)
        {
            RemoveRelation(Environment.ClassificationRelation, classification);
        }

        /// <summary>
        /// The relationships that start at this class.
        /// </summary>
        public CYVIVEXClassList<Relationship> Relations
        {
            get { return new CYVIVEXClassList<Relationship>(Environment.LiveObjects().OfType<Relationship>().Where(r => r.TargetTypeLeft == this)); }
        }

        #endregion

        #region display data

        public DisplayDataMetaClass OwnDisplayData
        {
            get { return GetLinkedObject(DISPLAYDATA) as DisplayDataMetaClass; }
            set { SetLinkedObject(DISPLAYDATA, value); }
        }

        /// <summary>
        /// The class's own display data, else the one of its nearest ancestor that has one.
        /// </summary>
        public new DisplayDataMetaClass DisplayData
        {
            get { return Ancestry().Select(mc => mc.OwnDisplayData).FirstOrDefault(d => d != null); }
        }

        internal override DisplayData EffectiveDisplayData()
        {
            return DisplayData;
        }

        internal override MetaClass OwnDisplayDataClass()
        {
            return DefaultDisplayObjectMetaClass;
        }

        public MetaClass DefaultDisplayObjectMetaClass
        {
            get { return Environment.DisplayDataMetaClassClass; }
        }

        #endregion
    }

    /// <summary>
    /// A property definition of meta classes.
    /// </summary>
    public class MetaProperty : RelationalObject
    {
        private const string PROPERTYTYPE = "PROPERTYTYPE";
        private const string METAREFERENCE = "METAREFERENCE";
        private const string UNITITEM = "UNITITEM";

        public PropertyTypes PropertyType
        {
            get { return GetValue(PROPERTYTYPE, PropertyTypes.Value); }
            set { SetStoredValue(PROPERTYTYPE, value); }
        }

        /// <summary>
        /// System meta properties are signature (read-only) properties.
        /// </summary>
        public bool IsSignature
        {
            get { return IsSystemObject; }
        }

        public Reference MetaReference
        {
            get { return GetLinkedObject(METAREFERENCE) as Reference; }
            set { SetLinkedObject(METAREFERENCE, value); }
        }

        public UnitItem UnitItem
        {
            get { return GetLinkedObject(UNITITEM) as UnitItem; }
            set { SetLinkedObject(UNITITEM, value); }
        }

        /// <summary>
        /// The value of the system property Category.
        /// </summary>
        public SelectiveItem CategoryObject
        {
            get { return GetLinkedObject(Environment.SystemStringName(SystemStrings.Category)) as SelectiveItem; }
            set { SetLinkedObject(SystemStrings.Category, value); }
        }

        /// <summary>
        /// The value of the system property MultiLanguage.
        /// </summary>
        public bool MultiLanguage
        {
            get { return GetValue(Environment.SystemStringName(SystemStrings.MultiLanguage), false); }
        }

        /// <summary>
        /// The list whose UID is the value of the system property SelectiveList.
        /// </summary>
        public SelectiveList SelectiveList
        {
            get
            {
                object uid = GetStoredValue(Environment.SystemStringName(SystemStrings.SelectiveList));
                if (!(uid is Guid))
                {
                    return null;
                }
                return (Environment.Find((Guid)uid) as SelectiveList)
                    ?? Environment.InjectedSelectiveLists().FirstOrDefault(l => l.UID == (Guid)uid);
            }
        }

        /// <summary>
        /// The value of the system property ORDER_ID.
        /// </summary>
        public int OrderID
        {
            get { return GetValue(Environment.SystemStringName(SystemStrings.ORDER_ID), 0); }
        }
    }

    /// <summary>
    /// A relationship between a left and a right meta class; its relations carry data of the DataMetaClass.
    /// </summary>
    public class Relationship : RelationalObject
    {
        public MetaClass TargetTypeLeft
        {
            get { return GetLinkedObject(Environment.SystemStringName(SystemStrings.L_RELATION_TO_META_CLASS_LEFT)) as MetaClass; }
        }

        public MetaClass TargetTypeRight
        {
            get { return GetLinkedObject(Environment.SystemStringName(SystemStrings.L_RELATION_TO_META_CLASS_RIGHT)) as MetaClass; }
        }

        public MetaClass DataMetaClass
        {
            get { return GetLinkedObject(Environment.SystemStringName(SystemStrings.L_RELATION_TO_RELATIONDATAMETACLASS)) as MetaClass; }
        }
    }

    /// <summary>
    /// A reference to a meta class, used by reference properties.
    /// </summary>
    public class Reference : ContentClass
    {
        private const string TARGETMETACLASS = "TARGETMETACLASS";

        public MetaClass TargetMetaClass
        {
            get { return GetLinkedObject(TARGETMETACLASS) as MetaClass; }
            set { SetLinkedObject(TARGETMETACLASS, value); }
        }

        /// <summary>
        /// The references whose target is the given class (or, with includeDerivates, one of its derivates).
        /// </summary>
        public static IEnumerable<Reference> ReferencesToMetaClass(CYVIVEXEnvironment environment, MetaClass target, bool includeDerivates)
        {
            if (target == null)
            {
                return new List<Reference>();
            }
            return environment.GetSystemMetaClass(SystemObjects.REFERENCE).Instances().OfType<Reference>()
                .Where(r => r.TargetMetaClass != null && (r.TargetMetaClass == target || (includeDerivates && r.TargetMetaClass.IsDerivateOf(target))))
                .ToList();
        }
    }

    /// <summary>
    /// A system class of the kernel's design (read-only for the modeller).
    /// </summary>
    public class SystemDesignMetaClass : MetaClass
    {
    }

    /// <summary>
    /// A system meta property of the kernel's design (read-only for the modeller).
    /// </summary>
    public class SystemDesignMetaProperty : MetaProperty
    {
    }
}

namespace CYVIVEX.Kernel.Classification
{
    using CYVIVEX.Kernel;

    /// <summary>
    /// A built-in classification class.
    /// </summary>
    public class SystemClassifications : MetaClass
    {
        public static IEnumerable<MetaClass> GetInitialSystemClassifications(CYVIVEXEnvironment environment)
        {
            return environment.LiveObjects().OfType<SystemClassifications>().ToList();
        }
    }

    /// <summary>
    /// The root of all classification classes. Every object made with this constructor stands for the
    /// environment's one root classification: links to it resolve to that object.
    /// </summary>
    public class RootClassification : SystemClassifications
    {
        public RootClassification(CYVIVEXEnvironment environment)
        {
            Initialize(environment, environment.GetSystemMetaClass(SystemObjects.META_CLASS), environment.RootClassificationUID, false);
        }
    }
}
