// Stand-in for the CYVIVEX kernel (the host program this library talks to, which cannot be had here):
// the access-control model: views and their items, contexts, scopes and application contexts.
using System;
using System.Collections.Generic;
using System.Linq;
using CYVIVEX.Content.ACM;
using CYVIVEX.Kernel;

namespace CYVIVEX.Content
{
    /// <summary>
    /// A view: root objects and the items that say which objects are children of which.
    /// </summary>
    public class View : ContentClass
    {
        public CYVIVEXClassList<RelatedViewItem> ViewItems()
        {
            return new CYVIVEXClassList<RelatedViewItem>(RelatesTo(SystemObjects.MC___RELATION__RIGIDVIEW_IMPLEMENTS_VIEWITEM).OfType<RelatedViewItem>());
        }

        public CYVIVEXClassList<ContentClass> RootObjects()
        {
            return new CYVIVEXClassList<ContentClass>(RelatesTo(SystemObjects.MC___RELATION__RIGIDVIEW_LOGICALROOT_OBJECT).OfType<ContentClass>());
        }

        /// <summary>
        /// The children of an object along the view items defined for its class: objects of the item's child class
        /// whose reference property links to the parent, and objects related to the parent by the item's relationship.
        /// </summary>
        public CYVIVEXClassList<ContentClass> Children(ContentClass parent)
        {
            var result = new CYVIVEXClassList<ContentClass>();
            if (parent == null || parent.MetaClass == null)
            {
                return result;
            }
            foreach (RelatedViewItem item in ViewItems().Where(i => parent.MetaClass.IsDerivateOf(i.DefinedMetaClass)))
            {
                IEnumerable<RelationalObject> children = Enumerable.Empty<RelationalObject>();
                ReferenceViewItem referenceItem = item as ReferenceViewItem;
                RelationViewItem relationItem = item as RelationViewItem;
                if (referenceItem != null)
                {
                    MetaClass childClass = referenceItem.ChildrenMetaClassType;
                    children = Environment.LiveObjects().OfType<RelationalObject>()
                        .Where(o => (childClass == null || (o.MetaClass != null && o.MetaClass.IsDerivateOf(childClass)))
                            && o.GetLinkedObject(referenceItem.ReferencePropertyName) == parent);
                }
                else if (relationItem != null)
                {
                    children = relationItem.EvaluateRelationReverse ? parent.RelatesFrom(relationItem.Relationship) : parent.RelatesTo(relationItem.Relationship);
                }
                result.AddRange(children.OfType<ContentClass>().Where(c => !result.Contains(c)));
            }
            return result;
        }
    }

    /// <summary>
    /// An item of a view that gives objects of its defined class children of its target class.
    /// </summary>
    public class RelatedViewItem : ContentClass
    {
        private const string DEFINEDMETACLASS = "DEFINEDMETACLASS";
        private const string EVALUATERELATIONREVERSE = "EVALUATERELATIONREVERSE";

        public MetaClass DefinedMetaClass
        {
            get { return GetLinkedObject(DEFINEDMETACLASS) as MetaClass; }
            set { SetLinkedObject(DEFINEDMETACLASS, value); }
        }

        public bool EvaluateRelationReverse
        {
            get { return GetValue(EVALUATERELATIONREVERSE, false); }
            set { SetStoredValue(EVALUATERELATIONREVERSE, value); }
        }

        public virtual MetaClass TargetMetaClass()
        {
            return null;
        }
    }

    /// <summary>
    /// A view item whose children are related to the parent by a relationship.
    /// </summary>
    public class RelationViewItem : RelatedViewItem
    {
        private const string RELATIONSHIP = "RELATIONSHIP";

        public Relationship Relationship
        {
            get { return GetLinkedObject(RELATIONSHIP) as Relationship; }
            set { SetLinkedObject(RELATIONSHIP, value); }
        }

        public override MetaClass TargetMetaClass()
        {
            return EvaluateRelationReverse ? Relationship?.TargetTypeLeft : Relationship?.TargetTypeRight;
        }
    }

    /// <summary>
    /// A view item whose children link to the parent with a reference property.
    /// </summary>
    public class ReferenceViewItem : RelatedViewItem
    {
        private const string CHILDRENMETACLASSTYPE = "CHILDRENMETACLASSTYPE";
        private const string REFERENCEPROPERTYNAME = "REFERENCEPROPERTYNAME";

        public MetaClass ChildrenMetaClassType
        {
            get { return GetLinkedObject(CHILDRENMETACLASSTYPE) as MetaClass; }
            set { SetLinkedObject(CHILDRENMETACLASSTYPE, value); }
        }

        public string ReferencePropertyName
        {
            get { return GetValue<string>(REFERENCEPROPERTYNAME, null); }
            set { SetStoredValue(REFERENCEPROPERTYNAME, value); }
        }

        public override MetaClass TargetMetaClass()
        {
            return ChildrenMetaClassType;
        }
    }

    /// <summary>
    /// A scope of a context.
    /// </summary>
    public class ContextScope : ContentClass, IContextScope
    {
    }
}

namespace CYVIVEX.Content.ACM
{
    public interface IContextScope
    {
        Guid UID { get; }
    }

    /// <summary>
    /// The scope of a meta class in a context: the meta properties and classifications it shows.
    /// </summary>
    public class MetaClassScope : ContextScope
    {
        private const string TARGETMETACLASS = "TARGETMETACLASS";

        public MetaClass TargetMetaClass
        {
            get { return GetLinkedObject(TARGETMETACLASS) as MetaClass; }
            set { SetLinkedObject(TARGETMETACLASS, value); }
        }

        public IEnumerable<MetaProperty> MetaProperties()
        {
            return RelatesTo(SystemObjects.MetaProperty).OfType<MetaProperty>().ToList();
        }

        public List<MetaClass> ClassificationInterfaces
        {
            get { return RelatesTo(SystemObjects.ContextClassificationInterfaceScope).OfType<MetaClass>().ToList(); }
        }
    }

    /// <summary>
    /// The scope of a query in a context: the meta properties of the query it shows.
    /// </summary>
    public class QueryScope : ContextScope
    {
        private const string QUERYINSTANCE = "QUERYINSTANCE";

        public Query QueryInstance
        {
            get { return GetLinkedObject(QUERYINSTANCE) as Query; }
            set { SetLinkedObject(QUERYINSTANCE, value); }
        }

        public IEnumerable<MetaProperty> MetaProperties()
        {
            return RelatesTo(SystemObjects.scopedQuery2MetaProperty).OfType<MetaProperty>().ToList();
        }

        /// <summary>
        /// The meta properties the scope is evaluated on: those scoped on it.
        /// </summary>
        public IEnumerable<MetaProperty> EvaluateBaseMetaPropertyCollection()
        {
            return MetaProperties();
        }
    }

    /// <summary>
    /// A context: a view, scopes, infrastructure objects and the creation and deletion rights it grants.
    /// </summary>
    public class Context : ContentClass
    {
        private const string VIEW = "VIEW";
        private const string CREATIONALLOWED = "CREATIONALLOWED_";
        private const string DELETIONALLOWED = "DELETIONALLOWED_";

        public View View
        {
            get { return GetLinkedObject(VIEW) as View; }
            set { SetLinkedObject(VIEW, value); }
        }

        public List<IContextScope> ContextItems()
        {
            return RelatesTo(SystemObjects.ContextScope).OfType<ContextScope>().Cast<IContextScope>().ToList();
        }

        public CYVIVEXClassList<ContentClass> Infrastructure()
        {
            return new CYVIVEXClassList<ContentClass>(RelatesTo(SystemObjects.MC___RELATION__CONTEXTSCOPE_INFRASTRUCTURE_OBJECT).OfType<ContentClass>());
        }

        public IContextScope FindSuitableScope(ContentClass instance)
        {
            return FindSuitableScope(instance?.MetaClass);
        }

        /// <summary>
        /// The meta class scope of this context whose target is the nearest ancestor (or the class itself).
        /// </summary>
        public IContextScope FindSuitableScope(MetaClass metaClass)
        {
            if (metaClass == null)
            {
                return null;
            }
            List<MetaClass> ancestry = metaClass.Ancestry();
            return ContextItems().OfType<MetaClassScope>()
                .Where(s => s.TargetMetaClass != null && ancestry.Contains(s.TargetMetaClass))
                .OrderBy(s => ancestry.IndexOf(s.TargetMetaClass))
                .FirstOrDefault();
        }

        public bool IsCreationAllowed(IContextScope scope)
        {
            return scope != null && GetValue(CREATIONALLOWED + scope.UID, false);
        }

        public void SetCreationAllowed(IContextScope scope, object condition, bool allowed)
        {
            if (scope != null)
            {
                SetStoredValue(CREATIONALLOWED + scope.UID, allowed);
            }
        }

        public ACMDeleteConfiguration IsDeletionAllowed(MetaClass metaClass)
        {
            return metaClass != null ? GetValue(DELETIONALLOWED + metaClass.UID, ACMDeleteConfiguration.NotAllowed) : ACMDeleteConfiguration.NotAllowed;
        }

        public void SetDeletionAllowed(MetaClass metaClass, ACMDeleteConfiguration configuration)
        {
            if (metaClass != null)
            {
                SetStoredValue(DELETIONALLOWED + metaClass.UID, configuration);
            }
        }
    }

    /// <summary>
    /// An application: the contexts it lists.
    /// </summary>
    public class ApplicationContext : ContentClass
    {
        public CYVIVEXClassList<Context> Contexts()
        {
            return new CYVIVEXClassList<Context>(RelatesTo(SystemObjects.RELATIONSHIP_APPLICATIONCONTEXT2COMMONCONTEXTLISTSOURCE).OfType<Context>());
        }
    }
}
