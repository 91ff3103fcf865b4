/*
 * Maps smart models of type TModel onto environment objects of type TUBIKObject. Subclasses supply
 * Find, Load, Create and SaveDependencies, and the base class runs the persistence flow around
 * them. Persist sends a model to Save or Delete according to its Deleted flag. Save finds or
 * creates the instance, writes details, saves, writes dependencies when that is allowed, writes
 * international descriptions and saves again. Load finds a live instance, has the subclass fill a
 * model, then overlays the common properties. The many Find/Create helpers resolve a system meta
 * class from the environment, try a UID lookup first and then fall back to the first instance with
 * a matching name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYVIVEX.Content;
using CYVIVEX.Content.ACM;
using CYVIVEX.Display;
using CYVIVEX.Interface;
using CYVIVEX.Kernel;
using CYVIVEX.Kernel.Classification;
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Provider
{
    /// <summary>
    /// Base class for providing individual smart models
    /// </summary>
    /// <typeparam name="TModel">Type of the smart model to provide</typeparam>
    /// <typeparam name="TUBIKObject">Type of the CYVIVEX object to provide</typeparam>
    public abstract class IndividualSmartModelProvider<TModel, TUBIKObject> : IIndividualSmartModelProvider where TModel : SMObject where TUBIKObject : BaseClass
    {
        /// <summary>
        /// Find the corresponding CYVIVEX object within the provided environment context
        /// </summary>
        /// <param name="environment">CYVIVEX environment to use for finding object</param>
        /// <param name="sm">Smart Model to adress the instance</param>
        /// <returns>The instance corresponding to the smart model</returns>
        protected abstract TUBIKObject Find(CYVIVEXEnvironment environment, TModel sm);

        /// <summary>
        /// Load the details corresponding to the CYVIVEX Object
        /// </summary>
        /// <param name="environment">CYVIVEX environment to use for loading the details</param>
        /// <param name="descriptor">Descriptor to load details on. The guid should already be adressed</param>
        /// <param name="instance">Instance where details are given on. Can be NULL, if the instance was not found!</param>
        /// <returns>Smart Model with same UID as the descriptor (if this details where not empty)</returns>
        protected abstract TModel Load(CYVIVEXEnvironment environment, TModel descriptor, TUBIKObject instance);

        /// <summary>
        /// Create the corresponding CYVIVEX object within the provided environment context.
        /// The instance can only be created if all dependencies are resolved!
        /// </summary>
        /// <param name="environment">CYVIVEX environment to use for the creation of the object</param>
        /// <param name="sm">Smart Model as a descriptor for the instance</param>
        /// <returns>Newly created instance</returns>
        protected abstract TUBIKObject Create(CYVIVEXEnvironment environment, TModel sm);

        /// <summary>
        /// Save the dependecies ONLY on the provided instance
        /// </summary>
        /// <param name="environment">CYVIVEX environment to use for saving</param>
        /// <param name="smartModel">Models which dependencies shall be saved</param>
        /// <param name="instance">Instance where dependencies shall be saved</param>
        protected abstract void SaveDependencies(CYVIVEXEnvironment environment, TModel smartModel, TUBIKObject instance);

        /// <summary>
        /// Reports TModel as the model type this provider handles, which is the same type test that
        /// IsRelevant applies to incoming models.
        /// </summary>
        public Type GetSmartModelType()
        {
            return typeof(TModel);
        }

        /// <summary>
        /// The cast to TModel throws InvalidCastException for a non-null model of another type, so
        /// callers must check IsRelevant first. Lookup goes through FindInstance, so it is timed
        /// like every other find.
        /// </summary>
        public BaseClass FindCYVIVEXObject(CYVIVEXEnvironment environment, SMObject sm)
        {
            return FindInstance(environment, (TModel)sm);
        }

        /// <summary>
        /// Virtual so a subclass can narrow relevance further. A null model gives false because the
        /// `is` test fails on null.
        /// </summary>
        public virtual bool IsRelevant(SMObject model)
        {
            return model is TModel;
        }

        /// <summary>
        /// Returns the saved instance's UID for live models and null for deleted ones. For example,
        /// a model with Deleted = false whose instance gets UID U yields U, while the same model
        /// with Deleted = true is removed and yields null.
        /// </summary>
        public Guid? Persist(CYVIVEXEnvironment environment, SMObject smartModel)
        {
            // Stays null on the delete path, so callers cannot tell a successful delete from a
            // save that produced no instance.
            Guid? uid = null;
            if (!smartModel.Deleted)
            {
                uid = Save(environment, smartModel);
            }
            else
            {
                Delete(environment, smartModel);
            }
            return uid;
        }

        /// <summary>
        /// Public counterpart of the abstract Load. It resolves the instance first and calls the
        /// subclass only for an instance that exists and is not deleted, so the subclass never
        /// receives null from this path even though its contract allows it.
        /// </summary>
        public SMObject Load(CYVIVEXEnvironment environment, SMObject descriptor)
        {
            var instance = FindInstance(environment, (TModel)descriptor);

            SMObject result = null;
            // A deleted instance counts as missing, so loading its descriptor returns null just as
            // if nothing had been found.
            if (instance != null && !instance.IsDeleted)
            {
                result = Load(environment, (TModel)descriptor, instance);
                if (result != null)
                {
                    // Runs after the subclass Load, so UID, Name, Namespace, Description, the
                    // system flag, the icon and descriptions always come from the instance and
                    // override whatever the subclass set.
                    LoadDefaultProperties(environment, instance, result);
                    // Marks the result as carrying its direct dependencies. A model loaded here
                    // and saved back therefore has SaveDependencies called on it in Save.
                    result.GradeOfSpecification = GradeOfSpecification.DIRECT_DEPENDENCIES_SPECIFIED;
                }
            }
            return result;
        }

        /// <summary>
        /// The success result of TrySetValue is discarded, so a property the object does not accept
        /// is silently left unchanged.
        /// </summary>
        protected void WriteSystemPropertyValue(BaseClass c, SystemStrings id, object value)
        {
            c.TrySetValue(id, value);
        }

        /// <summary>
        /// The boolean from TryGetValue is ignored, and the caller receives only what the out
        /// parameter holds afterwards.
        /// </summary>
        protected object ReadSystemPropertyValue(BaseClass c, SystemStrings id)
        {
            object value = null;
            c.TryGetValue(id, out value);
            return value;
        }


        /// <summary>
        /// Copies the icon bytes from the content's display data into the model. If the model, the
        /// content or the display data is null, the model's Icon keeps its previous value.
        /// </summary>
        protected void SetIconOnSmartModel(SMObject smartModel, BaseClass content)
        {
            if (smartModel != null && content != null && content.DisplayData != null)
            {
                smartModel.Icon = content.DisplayData.IconImageByteArray();
            }
        }

        /// <summary>
        /// Reverse of SetIconOnSmartModel: writes the model's icon bytes into the content's own
        /// display data. A null icon leaves any existing icon on the content untouched rather than
        /// clearing it.
        /// </summary>
        protected void SetIconOnContent(BaseClass content, SMObject smartModel)
        {
            if (smartModel != null && content != null && smartModel.Icon != null)
            {
                // Fetches or creates display data owned by this content under the given key. The
                // cast assumes the returned object is a DisplayData.
                DisplayData d = (DisplayData)content.GetOrCreateOwnDisplayData("DDO_");
                if (d != null)
                {
                    d.SetIconImageByteArray(smartModel.Icon);
                    // The display data is saved here at once, independently of the later Save on
                    // the owning instance.
                    d.Save();
                }
            }
        }
        
        #region specific utility

        /// <summary>
        /// Keeps the view's reference items whose defined meta class is an ancestor of (or equal
        /// to, depending on IsDerivateOf) parentMetaClass. Items keep the order in which ViewItems
        /// returns them.
        /// </summary>
        protected List<ReferenceViewItem> FindReferenceViewItems(CYVIVEXEnvironment environment, MetaClass parentMetaClass, View view )
        {
            var result = new List<ReferenceViewItem>();
            // Materialises the filtered view items into a list before iterating, so the loop does
            // not run over a live enumeration.
            var col = new List<ReferenceViewItem>(view.ViewItems().OfType<ReferenceViewItem>());

            foreach (var item in col)
            {
                if (parentMetaClass.IsDerivateOf(item.DefinedMetaClass))
                {
                    result.Add(item);
                }
            }
            return result;
        }


        /// <summary>
        /// Same filtering as FindReferenceViewItems, applied to relation view items.
        /// </summary>
        protected List<RelationViewItem> FindRelationViewItems(CYVIVEXEnvironment environment, MetaClass parentMetaClass, View view)
        {
            var result = new List<RelationViewItem>();
            var col = new List<RelationViewItem>(view.ViewItems().OfType<RelationViewItem>());

            foreach (var item in col)
            {
                if (parentMetaClass.IsDerivateOf(item.DefinedMetaClass))
                {
                    result.Add(item);
                }
            }
            return result;
        }


        /// <summary>
        /// Returns both kinds of item in a single list, in ViewItems order, so reference and
        /// relation items stay interleaved as the view defines them.
        /// </summary>
        protected List<RelatedViewItem> FindReferenceAndRelationViewItems(CYVIVEXEnvironment environment, MetaClass parentMetaClass, View view)
        {           
            //
            // because of new relationship concept, it is quite hard to find out the instance of the relationship
            // of a view item only by inspecting the instance itself. 
            //
            // This implementation search over all ViewItems, and if the viewitem is a Reference/RelationViewItem
            // and the defined meta class of this relationviewitem is derivate from the parent metaclass, it will
            // be selected as matching.
            // Feasibility of this function depends on the fact, that usually only one reference/relationviewitem
            // will be created for a specific derivate, and because there is normally only one reference instance 
            // between base and derivate, this algorithm will succeed in most cases. 
            //
            var result = new List<RelatedViewItem>(view.ViewItems().OfType<RelatedViewItem>())
                .FindAll(vi => (vi is ReferenceViewItem || vi is RelationViewItem) && parentMetaClass.IsDerivateOf(vi.DefinedMetaClass));

            // An empty list, not null, is returned when nothing matches.
            return result;
        }
        #endregion

        #region environment utils

        /// <summary>
        /// A null UID returns null without touching the data factory. Every Find helper relies on
        /// this, so a missing UID falls straight through to its name search.
        /// </summary>
        protected BaseClass GetBaseObject(CYVIVEXEnvironment env, MetaClass mc, Guid? uid)
        {
            BaseClass result = null;
            if (uid.HasValue)
            {
                result = env.CYVIVEXDataFactory().GetBaseObject(mc, uid.Value);
            }
            return result;
        }

        /// <summary>
        /// Resolves the context system meta class, loads the context with contextUid and asks it
        /// for the scope that suits this instance. The result is null if the meta class is
        /// unavailable, the context does not exist, or no scope fits.
        /// </summary>
        protected IContextScope FindBestScope(CYVIVEXEnvironment environment, Guid contextUid, ContentClass instance)
        {
            IContextScope scope = null;

            //
            // try to find the context
            //
            BaseClass ctxtClass;
            if (environment.TryGetCustomizedSystemObject(SystemObjects.CONTEXT, out ctxtClass))
            {
                // The loaded object is cast to Context, so contextUid must identify a context
                // instance.
                Context c = (Context)environment.CYVIVEXDataFactory().GetBaseObject((MetaClass)ctxtClass, contextUid);
                if (c != null)
                {
                    scope = c.FindSuitableScope(instance);
                }
            }
            return scope;
        }

        /// <summary>
        /// Same steps as the instance overload, but the scope is chosen for a target meta class
        /// instead of a concrete instance.
        /// </summary>
        protected IContextScope FindBestScope(CYVIVEXEnvironment environment, Guid contextUid, MetaClass targetMC)
        {
            IContextScope scope = null;

            //
            // try to find the context
            //
            BaseClass ctxtClass;
            if (environment.TryGetCustomizedSystemObject(SystemObjects.CONTEXT, out ctxtClass))
            {
                Context c = (Context)environment.CYVIVEXDataFactory().GetBaseObject((MetaClass)ctxtClass, contextUid);
                if (c != null)
                {
                    scope = c.FindSuitableScope(targetMC);
                }
            }
            return scope;
        }

        //
        // find and create necessary classes and instances depending on uid or name (uid has a higher priority, if set)
        protected RelationalObject FindInstance(CYVIVEXEnvironment environment, Guid? uid, string className, bool? isSystemMetaClass, Guid instanceUid, string instanceName)
        {
            //
            // try to find the meta class
            //	
            MetaClass mc = FindMetaClass(environment, uid, className, isSystemMetaClass);
            // If no meta class is resolved by UID or by name, no instance search happens and the
            // method returns null.
            if (mc != null)
            {
                //
                // search for a reference by uid in environment
                //
                BaseClass r = GetBaseObject(environment, mc, instanceUid);
                // The UID lookup accepts only ContentClass results. Any other object found under
                // that UID is ignored, and the name search follows.
                if (r != null && r is ContentClass)
                {
                    return (ContentClass)r;
                }            

                //
                // search for a reference by name in this metaclass
                //
                if (!String.IsNullOrWhiteSpace(instanceName))
                {
                    // Name lookup returns the first instance in AllInstances order. With duplicate
                    // names, which one wins depends on that order.
                    var refOwners = mc.AllInstances(instanceName);
                    if (refOwners.Count > 0 && refOwners[0] != null)
                    {
                        return refOwners[0];
                    }
                }                
            }
            return null;
        }

        /// <summary>
        /// Tries the UID first, then the name. The result is null when the query system meta class
        /// is not configured or nothing matches.
        /// </summary>
        protected Query FindQuery(CYVIVEXEnvironment environment, Guid? uid, string name)
        {
            MetaClass queryMc;
            if (environment.TryGetCustomizedSystemObject(SystemObjects.QUERY, out queryMc))
            {
                BaseClass b = GetBaseObject(environment, queryMc, uid);
                if (b != null && b is Query)
                {
                    return (Query)b;
                }
                var col = queryMc.AllInstances(name);
                if (col.Count > 0)
                {
                    // Only the first name match is returned. Further queries with the same name
                    // are not considered.
                    return (Query)col[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Same UID-then-name strategy as FindQuery, applied to views.
        /// </summary>
        protected View FindView(CYVIVEXEnvironment environment, Guid? uid, string name)
        {
            MetaClass viewMc;
            if (environment.TryGetCustomizedSystemObject(SystemObjects.VIEW, out viewMc))
            {
                BaseClass b = GetBaseObject(environment, viewMc, uid);
                if (b != null && b is View)
                {
                    return (View)b;
                }
                var col = viewMc.AllInstances(name);
                if (col.Count > 0)
                {
                    return (View)col[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Creates the context with the caller's UID and saves it immediately. The result is null
        /// only when the context system meta class cannot be resolved.
        /// </summary>
        protected Context CreateContext(CYVIVEXEnvironment environment, Guid uid, string contextName, string ns)
        {
            Context c = null;

            MetaClass ctxtMc;
            if (environment.TryGetCustomizedSystemObject(SystemObjects.CONTEXT, out ctxtMc))
            {
                c = (Context)ctxtMc.CreateNewInstance(uid);
                c.Name = contextName;
                c.Namespace = ns;
                c.Save();
            }

            return c;
        }

        /// <summary>
        /// Unlike CreateContext, the UID is optional: with no UID the new view receives one
        /// generated by CreateNewInstance. The view is saved before it is returned.
        /// </summary>
        protected View CreateView(CYVIVEXEnvironment environment, Guid? uid, string viewName, string ns)
        {
            View v = null;

            MetaClass viewMc;
            if (environment.TryGetCustomizedSystemObject(SystemObjects.VIEW, out viewMc))
            {
                v = (View)(uid.HasValue ? viewMc.CreateNewInstance(uid.Value) : viewMc.CreateNewInstance());
                v.Name = viewName;
                v.Namespace = ns;
                v.Save();
            }

            return v;
        }

        /// <summary>
        /// A null name becomes "VIEW_GENERATED". For example, uid = null and viewName = null
        /// returns the first view named VIEW_GENERATED, or creates one with a fresh UID if none
        /// exists.
        /// </summary>
        protected View GetOrCreateView(CYVIVEXEnvironment environment, Guid? uid, string viewName, string ns)
        {
            if (viewName == null) viewName = "VIEW_GENERATED";
            View v = FindView(environment, uid, viewName);
            if (v == null)
            {
                // The new view reuses the requested UID, so a later FindView with the same UID
                // finds it directly.
                v = CreateView(environment, uid, viewName, ns);
            }
            return v;
        }

        /// <summary>
        /// Creates and saves a query with the given UID, name and namespace. The result is null
        /// when the query system meta class is unavailable.
        /// </summary>
        protected Query CreateQuery(CYVIVEXEnvironment environment, Guid uid, string name, string ns)
        {
            Query q = null;

            MetaClass queryMc;
            if (environment.TryGetCustomizedSystemObject(SystemObjects.QUERY, out queryMc))
            {
                q = (Query)queryMc.CreateNewInstance(uid);
                q.Name = name;
                q.Namespace = ns;
                q.Save();
            }

            return q;
        }

        /// <summary>
        /// Lookup uses the META_PROXY system object, whereas CreateMetaProxy derives from
        /// META_PROXY_BASE. A null name skips the name search entirely.
        /// </summary>
        protected MetaProxy FindMetaProxy(CYVIVEXEnvironment environment, Guid? uid, string name)
        {
            MetaProxy result = null;

            MetaClass mpMc;
            if (environment.TryGetCustomizedSystemObject(SystemObjects.META_PROXY, out mpMc))
            {
                BaseClass b = GetBaseObject(environment, mpMc, uid);
                if (b != null && b is MetaProxy)
                {
                    result = (MetaProxy)b;
                }
                else if (name != null)
                {
                    result = (MetaProxy)mpMc.AllInstances(name).FirstOrDefault();
                }
            }
            return result;
        }

        /// <summary>
        /// Resolves the target meta class by UID or name, then returns the first reference the
        /// environment lists for it. The result is null when the class is unknown or has no
        /// references.
        /// </summary>
        protected Reference FindReference(CYVIVEXEnvironment environment, Guid? targetMcUid, string targetMcName)
        {
            MetaClass targetMC = FindMetaClass(environment, targetMcUid, targetMcName);
            if (targetMC != null)
            {
                var col = Reference.ReferencesToMetaClass(environment, targetMC, false);
                return col.FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// The reference is named from its target, for example target "PUMP" gives "REF_PUMP". It
        /// is saved before it is returned. A null target returns null without creating anything.
        /// </summary>
        protected Reference CreateReference(CYVIVEXEnvironment environment, MetaClass targetMC, string ns)
        {
            Reference o = null;

            if (targetMC != null)
            {
                MetaClass refMc = null;
                environment.TryGetCustomizedSystemObject(SystemObjects.REFERENCE, out refMc);
                o = (Reference)refMc.CreateNewInstance();
                o.Name = "REF_" + targetMC.Name;
                o.TargetMetaClass = targetMC;
                o.Namespace = ns;
                o.Save();
            }
            return o;
        }

        /// <summary>
        /// Creates the proxy as a derivate of the proxy base class rather than as an instance. It
        /// is not saved here, so the caller must save it after any further setup.
        /// </summary>
        protected MetaProxy CreateMetaProxy(CYVIVEXEnvironment environment, Guid uid, string name, string ns, MetaClass targetType = null)
        {
            MetaProxy mp = null;

            MetaClass metaProxyMC;
            if (environment.TryGetCustomizedSystemObject(SystemObjects.META_PROXY_BASE, out metaProxyMC))
            {
                mp = (MetaProxy)metaProxyMC.CreateNewDerivate(uid);
                mp.Name = name;
                mp.Namespace = ns;
                mp.TargetType = targetType;
            }
            return mp;
        }

        /// <summary>
        /// UID wins over name. With a name only, systemObject acts as a preference, not a strict
        /// filter: a class with the matching flag is preferred, otherwise the first class with that
        /// name is returned.
        /// </summary>
        protected MetaClass FindMetaClass(CYVIVEXEnvironment environment, Guid? uid, string name, bool? systemObject = null)
        {
            MetaClass result = null;
            MetaClass mcMetaClass;
            if (environment.TryGetCustomizedSystemObject(SystemObjects.META_CLASS, out mcMetaClass))
            {
                BaseClass b = GetBaseObject(environment, mcMetaClass, uid);
                if (b != null && b is MetaClass)
                {
                    return (MetaClass)b;
                }

                if (!String.IsNullOrWhiteSpace(name))
                {
                    var possibleMCs = mcMetaClass.AllInstances(name);
                    
                    if (systemObject != null)
                    {
                        // Example: two classes named "X", one system and one not. With
                        // systemObject = false the non-system one is chosen. If only the system
                        // one exists, the fallback below still returns it.
                        result = (MetaClass)possibleMCs.Where(m => m.IsSystemObject == systemObject.Value).FirstOrDefault();
                    }

                    // This fallback also covers systemObject == null, where no filtering is
                    // attempted at all.
                    if (result == null)
                    {
                        result = (MetaClass)possibleMCs.FirstOrDefault();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Tries the UID first, then returns the first query item with the given name, or null.
        /// </summary>
        protected QueryItem FindQueryItem(CYVIVEXEnvironment environment, Guid? uid, string name)
        {
            MetaClass mcQueryItem;
            environment.TryGetCustomizedSystemObject(SystemObjects.QUERY_ITEM, out mcQueryItem);
            BaseClass b = GetBaseObject(environment, mcQueryItem, uid);
            if (b != null && b is QueryItem)
            {
                return (QueryItem)b;
            }
            else
            {
                var rel = mcQueryItem.AllInstances(name);
                return (QueryItem)rel.FirstOrDefault();
            }
        }

        /// <summary>
        /// Creates the query item with a fixed UID but does not save it. Persisting it is left to
        /// the caller, usually after it has been attached to its owner.
        /// </summary>
        protected QueryItem CreateQueryItem(CYVIVEXEnvironment environment, Guid uid, string name, string ns)
        {
            MetaClass mcQueryItem;
            environment.TryGetCustomizedSystemObject(SystemObjects.QUERY_ITEM, out mcQueryItem);
            QueryItem i = (QueryItem)mcQueryItem.CreateNewInstance(uid);
            i.Name = name;
            i.Namespace = ns;

            return i;
        }

        /// <summary>
        /// Search order: built-in initial classifications (by UID only), then meta classes via
        /// FindMetaClass, then injected classifications. The injected ones are searched only when
        /// isSystemClassification is null or true, so false never returns an injected
        /// classification.
        /// </summary>
        protected MetaClass FindClassification(CYVIVEXEnvironment environment, Guid? uid, string name, bool? isSystemClassification = null)
        {
            //
            // important note:
            // the classification can be one of the static classes, it can be a meta class or it can be a
            // specially injected classification
            //
            // find the private/internally defined classifications
            //
            var col = CYVIVEX.Kernel.Classification.SystemClassifications.GetInitialSystemClassifications(environment);
            // Comparing a Guid with a null Guid? is false, so with no UID this step never matches
            // and the search moves on to meta classes by name.
            MetaClass c = col.FirstOrDefault(a => a.UID == uid);

            //
            // find the under private/internally defined meta classes
            //
            if (c == null) c = FindMetaClass(environment, uid, name, isSystemClassification);

            //
            // do not find any of the above, but one of the externals (if a system object or not specified)
            //
            if (c == null && (!isSystemClassification.HasValue || isSystemClassification == true))
            {
                var extClass = environment.InjectedClassifications();
                if (extClass != null)
                {
                    //
                    // if no Object is found under the interally defined objects, search among
                    // the injected classifications
                    //
                    c = extClass.ToList().FirstOrDefault(m => (uid.HasValue && m.UID == uid.Value) || m.Name == name);
                }
            }
            
            //
            // return the classification
            //
            return c;
        }

        /// <summary>
        /// Creates a design meta class with a fixed UID. With default inheritance it inherits from
        /// the BASECLASS system object and becomes a STRUCTURE. The class is not saved here.
        /// </summary>
        protected MetaClass CreateMetaClass(CYVIVEXEnvironment environment, Guid uid, string name, string ns, bool useDefaultInheritance)
        {
            MetaClass mc = null;

            MetaClass mcMetaClass;
            if (environment.TryGetCustomizedSystemObject(SystemObjects.DESIGN_META_CLASS, out mcMetaClass))
            {                
                mc = (MetaClass)mcMetaClass.CreateNewInstance(uid);
                mc.Name = name;
                mc.Namespace = ns;

                //
                // Add default inheritance and ClassType
                //
                if (useDefaultInheritance)
                {
                    MetaClass defaultMC;
                    environment.TryGetCustomizedSystemObject(SystemObjects.BASECLASS, out defaultMC);
                    mc.Inheritance = defaultMC;
                    mc.ClassType = MetaClassTypes.STRUCTURE;
                }
            }

            return mc;
        }

        /// <summary>
        /// Ensures the meta class for smartModel exists and that its inheritance chain, built from
        /// the models' Parent links, exists too. Missing ancestors are created by recursion, from
        /// the top of the chain downwards.
        /// </summary>
        protected MetaClass CreateInheritanceRecursive(CYVIVEXEnvironment environment, SMMetaClass smartModel, SMMetaClass parentSM, MetaClass mc=null)
        {
            //
            // Find the corresponding MetaClass
            //
            if (mc == null && smartModel != null)
            {
                // Only a class without a parent model gets default inheritance at creation. A
                // class with a parent model has its inheritance set further below.
                mc = FindMetaClass(environment, smartModel.UBIKID, smartModel.Name, smartModel.IsSystemObject);
                if (mc == null)
                {
                    mc = CreateMetaClass(environment, smartModel.UBIKID, smartModel.Name, smartModel.Namespace, parentSM==null);                    
                }
            }

            // System meta classes are returned as found: their inheritance and class type are
            // never changed and they are not saved.
            if (mc != null && !mc.IsSystemObject)
            {
                //
                // build the inheritance if necessary
                //
                MetaClass parentMC = null;
                if (parentSM != null)
                {
                    parentMC = FindMetaClass(environment, parentSM.UBIKID, parentSM.Name, parentSM.IsSystemObject);
                    if (parentMC == null)
                    {
                        // Recursion example for chain A <- B <- C with none of them existing: C is
                        // created, B is not found and is built from (B, A), which in turn builds A
                        // from (A, null) with default inheritance. A is saved, B inherits A and is
                        // saved, then C inherits B.
                        parentMC = CreateInheritanceRecursive(environment, parentSM, parentSM.Parent);
                    }
                }

                if (parentMC != null)
                {
                    mc.Inheritance = parentMC;

                    // An abstract parent, whether directly or through its inherited type, makes
                    // the child abstract. Otherwise the child becomes a STRUCTURE.
                    if (parentMC.ClassType == MetaClassTypes.ABSTRACT_CLASS ||
                        parentMC.InheritedClassType == MetaClassTypes.ABSTRACT_CLASS)
                    {
                        mc.ClassType = MetaClassTypes.ABSTRACT_CLASS;
                    }
                    else
                    {
                        mc.ClassType = MetaClassTypes.STRUCTURE;
                    }
                }

                // Saved even when no parent was resolved, so a newly created root class is
                // persisted with its default inheritance.
                mc.Save();
            }           

            return mc;
        }

        /// <summary>
        /// Like CreateMetaClass, but the class type is CLASSIFICATION and default inheritance
        /// points to a new RootClassification for this environment. The class is not saved here.
        /// </summary>
        protected MetaClass CreateClassification(CYVIVEXEnvironment environment, Guid uid, string name, string ns, bool useDefaultInheritance)
        {
            MetaClass mc = null;

            MetaClass mcMetaClass;
            if (environment.TryGetCustomizedSystemObject(SystemObjects.DESIGN_META_CLASS, out mcMetaClass))
            {
                mc = (MetaClass)mcMetaClass.CreateNewInstance(uid);
                mc.Name = name;
                mc.Namespace = ns;

                mc.ClassType = MetaClassTypes.CLASSIFICATION;

                //
                // Add default inheritance
                //
                if (useDefaultInheritance)
                {
                    RootClassification c = new RootClassification(environment);
                    mc.Inheritance = c;
                }
            }

            return mc;
        }

        /// <summary>
        /// Creates a query scope with a fixed UID and name. It is not saved here.
        /// </summary>
        protected QueryScope CreateQueryScope(CYVIVEXEnvironment environment, Guid uid, string name, string ns)
        {
            MetaClass mcQuery;
            environment.TryGetCustomizedSystemObject(SystemObjects.QUERY_SCOPE, out mcQuery);
            QueryScope i = (QueryScope)mcQuery.CreateNewInstance(uid);
            i.Name = name;
            i.Namespace = ns;

            return i;
        }

        /// <summary>
        /// Creates a scope bound to a target meta class. It is not saved here.
        /// </summary>
        protected MetaClassScope CreateMetaClassScope(CYVIVEXEnvironment environment, Guid uid, string name, string ns, MetaClass targetMC)
        {
            MetaClass mcScope;
            environment.TryGetCustomizedSystemObject(SystemObjects.METACLASS_SCOPE, out mcScope);
            MetaClassScope i = (MetaClassScope)mcScope.CreateNewInstance(uid);
            i.Name = name;
            i.Namespace = ns;
            i.TargetMetaClass = targetMC;

            return i;
        }

        /// <summary>
        /// After the UID, the candidates are all scopes when the name is null, otherwise the scopes
        /// with that name. A null targetMetaClassName selects a scope without a target. Example:
        /// name "S" with target "PUMP" returns the first "S" scope whose target class is named
        /// PUMP.
        /// </summary>
        protected MetaClassScope FindMetaClassScope(CYVIVEXEnvironment environment, Guid? uid, string name, string targetMetaClassName)
        {
            MetaClass mcScope;
            environment.TryGetCustomizedSystemObject(SystemObjects.METACLASS_SCOPE, out mcScope);

            BaseClass b = GetBaseObject(environment, mcScope, uid);
            if (b != null && b is MetaClassScope)
            {
                return (MetaClassScope)b;
            }
            else
            {
                List<MetaClassScope> col = null;
                if (name == null)
                {
                    col = new List<MetaClassScope>(mcScope.Instances().OfType<MetaClassScope>());
                }
                else
                {
                    col = new List<MetaClassScope>(mcScope.AllInstances(name).OfType<MetaClassScope>());
                }

                MetaClassScope result;
                if (targetMetaClassName == null)
                {
                    result = col.Find(m => m.TargetMetaClass == null);
                }
                else
                {
                    result = col.Find(m => m.TargetMetaClass != null && m.TargetMetaClass.Name == targetMetaClassName);
                }

                return result;
            }            
        }

        /// <summary>
        /// Tries the UID first, then returns the first query scope with the given name, or null.
        /// </summary>
        protected QueryScope FindQueryScope(CYVIVEXEnvironment environment, Guid? uid, string name)
        {
            MetaClass mcScope;
            environment.TryGetCustomizedSystemObject(SystemObjects.QUERY_SCOPE, out mcScope);

            BaseClass b = GetBaseObject(environment, mcScope, uid);
            if (b != null && b is QueryScope)
            {
                return (QueryScope)b;
            }
            else
            {
                var col = mcScope.AllInstances(name);
                return (QueryScope)col.FirstOrDefault();
            }
        }

        /// <summary>
        /// Tries the UID first, then returns the first application context with the given name. The
        /// result is null when neither matches.
        /// </summary>
        protected ApplicationContext FindApp(CYVIVEXEnvironment environment, Guid? uid, string name)
        {
            ApplicationContext a = null;
            MetaClass mcApp;
            environment.TryGetCustomizedSystemObject(SystemObjects.APPLICATION, out mcApp);

            BaseClass b = GetBaseObject(environment, mcApp, uid);
            if (b != null && b is ApplicationContext)
            {
                return (ApplicationContext)b;
            }
            else
            {
                var col = mcApp.AllInstances(name);
                if (col != null && col.Count > 0)
                {
                    a = (ApplicationContext)col[0];
                }
                return a;
            }
        }
        
        /// <summary>
        /// The new list gets a UID generated by CreateNewInstance, not one chosen by the caller,
        /// and it is not saved here.
        /// </summary>
        protected SelectiveList CreateSelectiveList(CYVIVEXEnvironment env, string name, string nameSpace)
        {
            MetaClass c;
            env.TryGetCustomizedSystemObject(SystemObjects.SELECTIVE_LIST, out c);
            SelectiveList l = (SelectiveList)c.CreateNewInstance();
            l.Name = name;
            l.Namespace = nameSpace;

            return l;
        }

        /// <summary>
        /// Search order: UID, then stored lists by name, then injected selective lists by UID or
        /// name. Injected lists are consulted only when both earlier steps find nothing.
        /// </summary>
        protected SelectiveList FindSelectiveList(CYVIVEXEnvironment environment, Guid? uid, string name)
        {
            SelectiveList l = null;

            MetaClass mcSL;
            environment.TryGetCustomizedSystemObject(SystemObjects.SELECTIVE_LIST, out mcSL);

            BaseClass b = GetBaseObject(environment, mcSL, uid);
            if (b != null && b is SelectiveList)
            {
                return (SelectiveList)b;
            }
            else
            {
                var col = mcSL.AllInstances(name);
                if (col != null && col.Count > 0)
                {
                    l = (SelectiveList)col[0];
                }

                //
                // if nothing is found, search among the injected selective lists
                //
                if (l == null)
                {
                    var injected = environment.InjectedSelectiveLists();
                    if (injected != null)
                    {
                        //
                        // injected lists are searched by uid or by name
                        //
                        l = injected.FirstOrDefault(m => (uid.HasValue && m.UID == uid.Value) || m.Name == name);
                    }
                }

                return l;
            }
        }

        protected SelectiveItem FindSelectiveItem(CYVIVEXEnvironment environment, Guid? listUid, string selectiveListName, Object value)
        {
            SelectiveItem item = null;

            //
            // find the selective list instance
            //
            SelectiveList sl = FindSelectiveList(environment, listUid, selectiveListName);
            if (sl != null)
            {
                // Finds the first item whose value equals the requested one according to
                // DataComparationUtil.Equals. Null item collections and null items are tolerated
                // through the null-conditional operators.
                item = (SelectiveItem)sl.Items()?.FirstOrDefault(i => DataComparationUtil.Equals(i?.Value, value));
            }

            return item;
        }

        /// <summary>
        /// Creates a unit with a fixed UID and name. It is not saved here.
        /// </summary>
        protected Unit CreateUnit(CYVIVEXEnvironment environment, Guid uid, string name, string ns)
        {
            MetaClass m;
            environment.TryGetCustomizedSystemObject(SystemObjects.UNIT, out m);
            Unit u = (Unit)m.CreateNewInstance(uid);
            u.Name = name;
            u.Namespace = ns;

            return u;
        }

        /// <summary>
        /// Tries the UID first, then returns the first unit with the given name, or null.
        /// </summary>
        protected Unit FindUnit(CYVIVEXEnvironment environment, Guid? uid, string name)
        {
            Unit unit = null;

            MetaClass mcUnit;
            environment.TryGetCustomizedSystemObject(SystemObjects.UNIT, out mcUnit);

            BaseClass b = GetBaseObject(environment, mcUnit, uid);
            if (b != null && b is Unit)
            {
                return (Unit)b;
            }
            else
            {
                var col = mcUnit.AllInstances(name);
                if (col != null && col.Count>0)
                {
                    unit = (Unit)col[0];
                }
                return unit;
            }
        }

        protected UnitItem FindUnitItem(CYVIVEXEnvironment environment, Guid? unitUid, string unitName, double factor)
        {
            UnitItem item = null;

            //
            // find the unit instance
            //
            Unit u = FindUnit(environment, unitUid, unitName);
            if (u != null)
            {
                // SI factors are matched by exact double equality, with no tolerance, so the
                // factor passed must be the same double value that is stored.
                return u.UnitItems.FirstOrDefault(unitItem => unitItem.SIFactor.Equals(factor));
            }

            return item;
        }

        /// <summary>
        /// Tries the UID first, then returns the first context with the given name, or null.
        /// </summary>
        protected Context FindContext(CYVIVEXEnvironment environment, Guid? uid, string name)
        {
            Context context = null;

            MetaClass mcContext;
            environment.TryGetCustomizedSystemObject(SystemObjects.CONTEXT, out mcContext);

            BaseClass b = GetBaseObject(environment, mcContext, uid);
            if (b != null && b is Context)
            {
                return (Context)b;
            }
            else
            {
                var col = mcContext.AllInstances(name);
                if (col != null && col.Count > 0)
                {
                    context = (Context)col[0];
                }
                return context;
            }
        }

        /// <summary>
        /// Resolves the class, the parent-child relationship system object and the class's property
        /// named mpName. It returns the relation data that links the class to that property, or
        /// null when the class is not found.
        /// </summary>
        protected RelationData FindMetaClass2MetaProperty(CYVIVEXEnvironment environment, Guid? mcUid, bool? isSystemObject, string mcName, string mpName)
        {
            MetaClass cls = FindMetaClass(environment, mcUid, mcName, isSystemObject);
            if (cls != null)
            {
                Relationship r = null;
                environment.TryGetCustomizedSystemObject(SystemObjects.PARENT_CHILD_RELATION, out r);
                MetaProperty prop = cls.GetMetaProperty(mpName);

                return cls.GetRelationDataObject(r, prop);
            }
            return null;
        }

        /// <summary>
        /// Uses the plain system META_PROPERTY class instead of the customized lookup. The UID is
        /// checked first, then the first property with the given name is returned.
        /// </summary>
        protected MetaProperty FindMetaProperty(CYVIVEXEnvironment environment, Guid uid, string metaPropertyName)
        {
            MetaClass mcMetaProperty = environment.GetSystemMetaClass(SystemObjects.META_PROPERTY);

            BaseClass b = environment.CYVIVEXDataFactory().GetBaseObject(mcMetaProperty, uid);

            if (b is MetaProperty)
            {
                return (MetaProperty)b;
            }
            else
            {
                //
                // in a second run, try it with the name
                // 
                MetaClass metaPropertyMetaClass = environment.GetSystemMetaClass(SystemObjects.META_PROPERTY);
                var col = metaPropertyMetaClass.AllInstances(metaPropertyName);
                if (col != null && col.Count > 0)
                {
                    return (MetaProperty)col[0];
                }
                else
                {
                    // not found...
                    return null;
                }
            }
        }

        /// <summary>
        /// Creates a workflow with a fixed UID. It is not saved here.
        /// </summary>
        protected Workflow CreateWorkflow(CYVIVEXEnvironment environment, Guid uid, string name, string ns)
        {
            MetaClass mc;
            environment.TryGetCustomizedSystemObject(SystemObjects.WORKFLOW, out mc);
            Workflow workflow = (Workflow)mc.CreateNewInstance(uid);
            workflow.Name = name;
            workflow.Namespace = ns;
            return workflow;
        }

        /// <summary>
        /// Tries the UID first, then returns the first workflow with the given name, or null.
        /// </summary>
        protected Workflow FindWorkflow(CYVIVEXEnvironment environment, Guid? uid, string name)
        {
            Workflow workflow = null;

            MetaClass mcWorkflow;
            environment.TryGetCustomizedSystemObject(SystemObjects.WORKFLOW, out mcWorkflow);

            BaseClass b = GetBaseObject(environment, mcWorkflow, uid);
            if (b != null && b is Workflow)
            {
                return (Workflow)b;
            }
            else
            {
                var col = mcWorkflow.AllInstances(name);
                if (col != null && col.Count > 0)
                {
                    workflow = (Workflow)col[0];
                }
                return workflow;
            }
        }

        /// <summary>
        /// A UID lookup comes first. Otherwise the relations of mc are scanned for one with the
        /// same name, mc as its left type and, when childMC is given, childMC as its right type.
        /// The first such relation is returned.
        /// </summary>
        protected Relationship FindRelation(CYVIVEXEnvironment environment, Guid? uid, string name, MetaClass mc, MetaClass childMC=null)
        {
            Relationship r = null;
            if (uid.HasValue)
            {
                r = environment.CYVIVEXDataFactory().Relation(uid.Value);
            }

            if (r == null)
            {
                var col = environment.CYVIVEXDataFactory().RelationsByMetaClass(mc);
                foreach (Relationship rel in col)
                {
                    if (name == rel.Name &&
                        mc.Equals(rel.TargetTypeLeft) &&
                        (childMC==null || childMC.Equals(rel.TargetTypeRight)))
                    {
                        r = rel;
                        break;
                    }
                }
            }

            return r;
        }

        protected Relationship GetOrCreateRelation(CYVIVEXEnvironment environment, Guid? uid, string name, string ns, MetaClass mc, MetaClass childMC)
        {
            // Reuses an existing relation when one is found by UID or by name and endpoint types,
            // so repeated calls do not create duplicates.
            Relationship r = FindRelation(environment, uid, name, mc, childMC);
            if (r == null)
            {
                MetaClass relCls;
                environment.TryGetCustomizedSystemObject(SystemObjects.RELATIONSHIP, out relCls);
                if (relCls != null)
                {
                    // The new relation takes the requested UID or a generated one. It links the
                    // left and right meta classes and the combining-relation data class, and is
                    // saved before it is returned.
                    r = (Relationship)(uid.HasValue ? relCls.CreateNewInstance(uid.Value) : relCls.CreateNewInstance());
                    r.Name = name;
                    r.Namespace = ns;

                    r.SetLinkedObject(SystemStrings.L_RELATION_TO_META_CLASS_LEFT, mc);
                    r.SetLinkedObject(SystemStrings.L_RELATION_TO_META_CLASS_RIGHT, childMC);
                    MetaClass combineCls = null;
                    environment.TryGetCustomizedSystemObject(SystemObjects.COMBINING_RELATION, out combineCls);
                    r.SetLinkedObject(SystemStrings.L_RELATION_TO_RELATIONDATAMETACLASS, combineCls);

                    r.Save();
                }
            }
            return r;
        }

        /// <summary>
        /// Looks up the relation data by its UID under the relation's data meta class. Failing
        /// that, it loads both endpoints by their ids and asks the left object for its data towards
        /// the right one. The result is null when the relation or the left endpoint is missing.
        /// </summary>
        protected RelationData FindRelationData(CYVIVEXEnvironment env, Relationship rel, Guid? uid, Guid leftId, Guid rightId)
        {
            RelationData data = null;
            if (rel != null)
            {
                if (uid.HasValue)
                {
                    var rd = env.CYVIVEXDataFactory().GetBaseObject(rel.DataMetaClass, uid.Value);
                    if (rd != null)
                    {
                        data = (RelationData)rd;
                    }
                }

                if (data == null)
                {
                    var left = (RelationalObject)env.CYVIVEXDataFactory().GetBaseObject(rel.TargetTypeLeft, leftId);
                    var right = (RelationalObject)env.CYVIVEXDataFactory().GetBaseObject(rel.TargetTypeRight, rightId);
                    data = (left != null) ? left.GetRelationDataObject(rel, right) : null;
                }
            }
            return data;
        }

        /// <summary>
        /// Adds the relation from left to right and saves both endpoints before reading the data
        /// object back from the left side, so the returned data belongs to the stored link.
        /// </summary>
        protected RelationData CreateRelationData(CYVIVEXEnvironment env, Relationship rel, Guid leftId, Guid rightId)
        {
            RelationData rd = null;

            var left = (RelationalObject)env.CYVIVEXDataFactory().GetBaseObject(rel.TargetTypeLeft, leftId);
            var right = (RelationalObject)env.CYVIVEXDataFactory().GetBaseObject(rel.TargetTypeRight, rightId);

            left.AddRelation(rel, right);

            left.Save();
            right.Save();
            rd = left.GetRelationDataObject(rel, right);

            return rd;
        }

        /// <summary>
        /// Creates the property from the model and attaches it to mc. Saving either object is left
        /// to the caller.
        /// </summary>
        protected MetaProperty AddNewMetaPropertyToMetaClass(CYVIVEXEnvironment environment, SMMetaProperty sm, MetaClass mc)
        {
            MetaProperty newMP = CreateNewMetaProperty(environment, sm);
            mc.AddMetaProperty(newMP);

            return newMP;
        }

        /// <summary>
        /// The new property takes the model's UBIKID as its UID, so a later lookup by the model's
        /// ID finds it. Its type comes from the model's data type.
        /// </summary>
        protected MetaProperty CreateNewMetaProperty(CYVIVEXEnvironment environment, SMMetaProperty sm)
        {
            MetaProperty newMP;
            MetaClass mcMetaProperty;
            environment.TryGetCustomizedSystemObject(SystemObjects.DESIGN_META_PROPERTY, out mcMetaProperty);
            newMP = (MetaProperty)mcMetaProperty.CreateNewInstance(sm.UBIKID);
            newMP.Name = sm.Name;
            newMP.Namespace = sm.Namespace;
            newMP.PropertyType = sm.DataType.CYVIVEXValue;
            return newMP;
        }
        #endregion



        #region providing protected members

        /// <summary>
        /// Delete all corresponding instances for the descriptor according to its UID and properties.
        /// 
        /// This method can delete either already deleted or realy exsiting instances.
        /// </summary>
        /// <param name="environment">Environment in which the objects are stored</param>
        /// <param name="descriptor">Descriptor wich UID should be deleted in the environment</param>
        public virtual void Delete(CYVIVEXEnvironment environment, SMObject descriptor)
        {
            // try to find it...
            TUBIKObject instance = FindInstance(environment, (TModel)descriptor);

            //
            // just delete when found...
            // 
            if (instance != null && !instance.IsDeleted && !IsRealSystemObject(instance, descriptor))
            {
                // Deletion proceeds only for an instance that was found, is not already deleted
                // and is not a real system object. The subclass veto comes next, then dependencies
                // are removed before the instance itself, and the final Save persists the
                // deletion.
                if (IsDeleteAllowed(environment, (TModel)descriptor, instance))
                {
                    DeleteDependencies(environment, (TModel)descriptor, instance);
                    DoDelete(environment, (TModel)descriptor, instance);
                    instance.Save();
                }
            }
        }

        /// <summary>
        /// Override hook for how the instance is removed. By default it only marks the instance
        /// deleted, and Delete saves it afterwards.
        /// </summary>
        protected virtual void DoDelete(CYVIVEXEnvironment environment, TModel model, TUBIKObject instance)
        {
            instance.Delete();
        }

        /// <summary>
        /// Checks if the object can be deleted, e.g.:
        ///   - The object has no references from other objects, mandatory for the detection
        /// </summary>
        /// <param name="environment"></param>
        /// <param name="model"></param>
        /// <param name="instance"></param>
        /// <returns></returns>
        protected virtual bool IsDeleteAllowed(CYVIVEXEnvironment environment, TModel model, TUBIKObject instance)
        {
            // By default nothing vetoes deletion. Subclasses override this to block deleting
            // objects that are still referenced.
            return true;
        }

        /// <summary>
        /// Delete the dependencies for the provided descriptor.
        /// </summary>
        /// <param name="environment">Environment in which the objects are stored</param>
        /// <param name="model">SmartModel containing the dependencies</param>
        /// <param name="instance">Instance where the dependencies should be deleted</param>
        protected virtual void DeleteDependencies(CYVIVEXEnvironment environment, TModel model, TUBIKObject instance)
        {

        }

        /// <summary>
        /// Save the ONE SmartModel with all its dependencies in the environment.
        /// </summary>
        /// <param name="environment">Environment where the model is stored</param>
        /// <param name="smartModel">Model to store</param>
        public Guid? Save(CYVIVEXEnvironment environment, SMObject smartModel, bool useSameModel = false)
        {
            //
            // As the SmartModel can only be re-instantiated with a UID, the UID of the CYVIVEX object 
            // has to equal the smart model UID. 
            // 
            // Also if new models are created, they need to get a unique UID and their dependencies have to
            // be resolved before the model is created.
            //
            TModel model = (TModel)smartModel;
            // A null result means the environment has no object for this model yet, which sends
            // Save down the create path.
            TUBIKObject instance = FindInstance(environment, model);
           
            // for system classes, target meta class instance must be loaded, because the SMC is
            // partially transformed into the real system MetaClass structure.
            if (!IsRealSystemObject(instance, smartModel))
            {
                //
                // create a new CYVIVEX object, if required...
                //
                bool createNew = false;
                // createNew records that the instance came from this call, which later forces
                // dependencies to be written even when the model does not declare them.
                if (instance==null)
                {
                    PerformanceTracker.PerformanceEntry perfEntry = null;
                    if (PerformanceTracker.Instance.Track)
                    {
                        // Performance labels combine the model's name and UBIKID, for example
                        // "Pump_" followed by the UID. Entries exist only while tracking is
                        // switched on.
                        perfEntry = PerformanceTracker.Instance.CreatePerformanceEntry("Create", model.Name + "_" + model.UBIKID);
                        perfEntry.StartTracking();
                    }
                    instance = Create(environment, model);
                    if (PerformanceTracker.Instance.Track)
                    {
                        perfEntry.FinishTracking();
                    }
                    createNew = true;
                }

                //
                // store all details on the instance
                //
                if (instance != null)
                {
                    PerformanceTracker.PerformanceEntry perfEntry = null;
                    if (PerformanceTracker.Instance.Track)
                    {
                        perfEntry = PerformanceTracker.Instance.CreatePerformanceEntry("SaveDetails", model.Name + "_" + model.UBIKID);
                        perfEntry.StartTracking();
                    }
                    // Details are written and saved before dependencies, so SaveDependencies works
                    // on an instance that already holds its stored name and properties.
                    SaveDetails(environment, instance, model);
                    instance.Save();
                    if (PerformanceTracker.Instance.Track)
                    {
                        perfEntry.FinishTracking();
                        perfEntry = null;
                    }

                    //
                    // after details where saved, the dependencies can also be saved...
                    // either it is a self created instance, or the smart model must specify its dependencies
                    //
                    if (smartModel.AreDirectDependenciesSpecified || createNew)
                    {
                        if (PerformanceTracker.Instance.Track)
                        {
                            perfEntry = PerformanceTracker.Instance.CreatePerformanceEntry("SaveDependencies", model.Name + "_" + model.UBIKID);
                            perfEntry.StartTracking();
                        }
                        // For an existing instance whose model does not declare its direct
                        // dependencies, this step is skipped, so the dependencies already stored
                        // on the instance are left untouched.
                        SaveDependencies(environment, model, instance);
                        if (PerformanceTracker.Instance.Track)
                        {
                            perfEntry.FinishTracking();
                            perfEntry = null;
                        }
                    }

                    //
                    // save the descriptions of the object using the language manager
                    //
                    if (PerformanceTracker.Instance.Track)
                    {
                        perfEntry = PerformanceTracker.Instance.CreatePerformanceEntry("SaveDescriptions", model.Name + "_" + model.UBIKID);
                        perfEntry.StartTracking();
                    }
                    // Descriptions are written after dependencies, and the closing Save below
                    // stores them together with any changes made by SaveDependencies.
                    SaveInternationalDescriptions(environment, smartModel, instance);
                    if (PerformanceTracker.Instance.Track)
                    {
                        perfEntry.FinishTracking();
                        perfEntry = null;
                    }

                    //
                    // finally save the creater object
                    //
                    instance.Save();

                }
            }

            // Returns the UID for any instance, including an unchanged real system object that was
            // found. The result is null when no instance exists and none was created, for example
            // when Create returns null.
            return instance?.UID;
        }

        /// <summary>
        /// Specifies if the CYVIVEX object is a system meta class object, which must not be forcefully be loaded and updated!
        /// </summary>
        /// <param name="instance">CYVIVEX instance</param>
        /// <returns>TRUE if it is a system object, otherwise FALSE</returns>
        protected virtual bool IsRealSystemObject(TUBIKObject instance, SMObject smartModel)
        {
            // First checks by model: the five listed model kinds count as system objects when
            // their IsSystemObject flag is set. Other model kinds never qualify on their own flag.
            bool realSystemObject = (smartModel is SMMetaClass ||
                                    smartModel is SMClassification ||
                                    smartModel is SMSelectiveList ||
                                    smartModel is SMSelectiveItem ||
                                    smartModel is SMRelation) && smartModel.IsSystemObject;
            
            if (!realSystemObject && instance != null)
            {
                //
                // for readonly instances, a system object flag is hard to manage. Therefore
                // the instance type must be query for important internal types...
                //
                if (instance is SystemDesignMetaClass ||
                    instance is SystemDesignMetaProperty ||
                    instance is SystemClassifications)
                {
                    // These internal design types always count as system objects, whatever their
                    // own flags say.
                    realSystemObject = true;
                }
                else if (instance is MetaClass ||
                    instance is SelectiveItem ||
                    instance is ISelectiveItem ||
                    instance is SelectiveList ||
                    instance is ISelectiveList ||
                    instance is Relationship)
                {
                    // For meta classes, selective lists and items, and relationships, the
                    // instance's own IsSystemObject flag decides. Any other instance type stays
                    // non-system.
                    realSystemObject = instance.IsSystemObject;
                }
            }
            
            return realSystemObject;
        }

        protected virtual void SaveInternationalDescriptions(CYVIVEXEnvironment environment, SMObject smartModel, BaseClass instance)
        {
            // Each entry maps a language name to a description. Languages the language manager
            // cannot resolve to an index are skipped.
            foreach (KeyValuePair<string, string> kvp in smartModel.DescriptionsByLanguage)
            {
                int index;
                if (environment.LanguageManager.TryGetLanguageIndex(kvp.Key, out index))
                {
                    try
                    {
                        // An exception from one description is caught, so the remaining languages
                        // are still written.
                        instance.SetInternationalDescription(index, kvp.Value);
                    }
                    catch(Exception e) { }
                }
            }
        }

        /// <summary>
        /// Clears the model's descriptions and refills them from every language the manager knows.
        /// A language whose lookup fails, or whose read throws, is left out.
        /// </summary>
        protected virtual void LoadInternationalDescriptions(CYVIVEXEnvironment environment, SMObject result, BaseClass instance)
        {
            CYVIVEXClassList<Language> col = environment.LanguageManager.Languages;
            result.DescriptionsByLanguage.Clear();
            foreach (Language l in col)
            {
                int index;
                if (environment.LanguageManager.TryGetLanguageIndex(l.Name, out index))
                {
                    try
                    {
                        result.DescriptionsByLanguage.Add(l.Name, instance.InternationalDescription(index));
                    }
                    catch (Exception e) { }
                }
            }
        }

        /// <summary>
        /// Wraps the abstract Find in an optional "Find" performance entry. Save, Delete, Load and
        /// FindCYVIVEXObject all locate instances through this method.
        /// </summary>
        protected TUBIKObject FindInstance(CYVIVEXEnvironment environment, TModel sm)
        {
            PerformanceTracker.PerformanceEntry perfEntry = null;
            if (PerformanceTracker.Instance.Track)
            {
                perfEntry = PerformanceTracker.Instance.CreatePerformanceEntry("Find", sm.Name + "_" + sm.UBIKID);
                perfEntry.StartTracking();
            }
            var result = Find(environment, sm);
            if (PerformanceTracker.Instance.Track)
            {
                perfEntry.FinishTracking();
            }
            return result;
        }
        #endregion

        #region providing utility

        /// <summary>
        /// Fill all internal properties which are common to all SmartModels, such as Name, Namespace..
        /// </summary>
        /// <param name="environment">Environment where the object is stored.</param>
        /// <param name="instance">Instance which describes the object.</param>
        /// <param name="result">Descriptor which should be filled.</param>
        protected virtual void LoadDefaultProperties(CYVIVEXEnvironment environment, BaseClass instance, SMObject result)
        {
            // The model takes the instance's UID, which keeps model and object IDs equal once
            // loaded.
            result.UBIKID = instance.UID;
            result.Name = instance.Name;
            result.Namespace = instance.Namespace;
            result.Description = instance.Description;
            result.IsSystemObject = instance.IsSystemObject;
            SetIconOnSmartModel(result, instance);
            LoadInternationalDescriptions(environment, result, instance);
        }

        /// <summary>
        /// Save all details except dependencies, internal identifyers and international descriptions
        /// </summary>
        /// <param name="environment">Environment to use for saving</param>
        /// <param name="instance">Instance where details should be saved</param>
        /// <param name="smartModel">Smart Model where Details should be saved from</param>
        protected virtual void SaveDetails(CYVIVEXEnvironment environment, TUBIKObject instance, TModel smartModel)
        {
            // By default only the common properties are written. Subclasses extend this to store
            // their type-specific details.
            SaveDefaultProperties(instance, smartModel);
        }

        /// <summary>
        /// Save all default properties, such as Name, Namespace and Description.
        /// </summary>
        /// <param name="instance">Instance where properties should be saved</param>
        /// <param name="smartModel">Smart Model where properties should be saved from</param>
        protected virtual void SaveDefaultProperties(BaseClass instance, SMObject smartModel)
        {
            BaseProperty p = null;
            try
            {
                // Each property is written only when the instance defines it under that key, and
                // each try block is independent, so a failure on one does not stop the others.
                if (instance.TryGetProperty("NAME", out p))
                {
                    instance.Name = smartModel.Name; 
                }
            }
            catch (Exception e) { }

            try
            {
                if (instance.TryGetProperty("NAMESPACE", out p))
                {
                    instance.Namespace = smartModel.Namespace;
                }
            }
            catch (Exception e) { }

            try
            {
                if (instance.TryGetProperty("DESCR", out p))
                {
                    instance.Description = smartModel.Description;
                }
            }
            catch (Exception e) { }
            // The icon is written last and saves its display data right away, separately from the
            // instance.
            SetIconOnContent(instance, smartModel);
        }

        #endregion
    }
}
