/*
 * Converts between a stored Context with its View and an SMContext smart model, in both
 * directions. Loading reads the context's scopes, the view's root objects, connections and root
 * queries, and the context's infrastructure queries and objects into the smart model's
 * collections. Saving runs the other way: each Save method compares what the database holds with
 * the matching smart-model collection, unlinks the extras, and links or creates what is missing.
 * LoadAllScopes must fill AllScopes before LoadRootScopesAndInstances looks scopes up there.
 * SaveRootScopes may add dummy root instances to RootObjects before SaveRootObjects reconciles
 * that list against the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.Content.ACM;
using CYVIVEX.SmartModelling.Common.Models.ACM;
using CYVIVEX.Content;

namespace CYVIVEX.SmartModelling.Common.Provider
{
    /// <summary>
    /// Provider for SMContext smart models backed by Context objects; the overrides plug into the
    /// lifecycle of IndividualSmartModelProvider, and the protected helpers do the per-collection
    /// load and save work.
    /// </summary>
    public class ContextSmartModelProvider
        : IndividualSmartModelProvider<SMContext, Context>
    {
        /// <summary>
        /// Name prefix for placeholder content instances that SaveRootScopes links as logical
        /// roots; the scope name follows it, so a dummy for scope "S" is named
        /// "ROOT_SCOPE_DUMMY_S".
        /// </summary>
        private const string ROOT_SCOPE_DUMMY_PREFIX = "ROOT_SCOPE_DUMMY_";

        /// <summary>
        /// Looks the context up by the smart model's UBIKID and name.
        /// </summary>
        protected override Context Find(CYVIVEXEnvironment environment, SMContext sm)
        {
            return FindContext(environment, sm.UBIKID, sm.Name);
        }

        protected override SMContext Load(CYVIVEXEnvironment environment, SMContext descriptor, Context ctx)
        {
            // Builds a fresh smart model from the context; the rest of Load fills its collections
            // only when the context has a View.
            SMContext ctxSM = CommonAccess.SmartModelFactory.CreateContextSmartModel(ctx);

            // A context whose View is missing or of another type yields a smart model with only
            // the factory-set data and no ViewName.
            View view = ctx.View as View;
            if (view != null)
            {
                ctxSM.ViewName = view.Name;

                // Scopes are loaded first because LoadRootScopesAndInstances resolves each root
                // object's scope by searching smCtx.AllScopes by UBIKID.
                LoadAllScopes(environment, ctx, ctxSM, view);
                LoadRootScopesAndInstances(environment, ctx, ctxSM, view);
                LoadAllConnections(environment, ctx, ctxSM, view);

                LoadRootQueries(environment, ctxSM, view);
                LoadInfraQueries(environment, ctx, ctxSM);
                LoadInfraInstances(environment, ctx, ctxSM);
            }

            return ctxSM;
        }

        /// <summary>
        /// Replaces RootQueries with one SMQuery for each object that the view relates to through
        /// the root-query relationship, each with a meta-class model built from the query's
        /// FilterClass.
        /// </summary>
        protected void LoadRootQueries(CYVIVEXEnvironment environment, SMContext smCtx, View view)
        {
            Relationship rel_rigidview_query = null;
            environment.TryGetCustomizedSystemObject<Relationship>(SystemObjects.MC___RELATION__RIGIDVIEW_ROOTQUERY_QUERY, out rel_rigidview_query);

            CYVIVEXClassList<RelationalObject> related = view.RelatesTo(rel_rigidview_query);

            // Clearing first keeps repeated loads from piling up duplicate queries.
            smCtx.RootQueries.Clear();
            foreach (RelationalObject rel_obj in related)
            {
                // Every related object is cast to Query, so an object of another type here makes
                // the cast throw.
                Query desc = (Query)rel_obj;

                SMMetaClass smMC = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(desc.FilterClass);
                SMQuery smQuery = CommonAccess.SmartModelFactory.CreateQuerySmartModel(desc, smMC);

                smCtx.RootQueries.Add(smQuery);
            }
        }

        /// <summary>
        /// Adds one SMScopedConnection per RelatedViewItem of the view; the parent is the item's
        /// DefinedMetaClass and the child is its target meta class.
        /// </summary>
        protected void LoadAllConnections(CYVIVEXEnvironment environment, Context ctx, SMContext smCtx, View view)
        {
            IEnumerable<RelatedViewItem> related = view.ViewItems().OfType<RelatedViewItem>();
            foreach (RelatedViewItem vi in related)
            {
                // Items without a DefinedMetaClass are skipped, since a connection needs a parent
                // class.
                if (vi != null && vi.DefinedMetaClass != null)
                {
                    SMMetaClass parent = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(vi.DefinedMetaClass);
                    SMMetaClass child = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(vi.TargetMetaClass());

                    SMScopedConnection smVi = CommonAccess.SmartModelFactory.CreateScopedConnectionSmartModel(vi.UID, vi.Namespace, vi.Name, vi.Description, parent, child, smCtx);
                    // Marks that the dependencies for this connection were given explicitly.
                    smVi.AreDirectDependenciesSpecified = true;

                    // A relation item carries its Relationship as the connection's SMObject; if
                    // the relationship is null, SMObject stays null but the connection is still
                    // added.
                    if (vi is RelationViewItem)
                    {
                        smVi.UsesRelation = true;
                        Relationship rel = (vi as RelationViewItem).Relationship;
                        smVi.SMObject = rel == null ? null : CommonAccess.SmartModelFactory.CreateRelationSmartModel(rel);
                    }
                    else if (vi is ReferenceViewItem)
                    {
                        smVi.UsesRelation = false;
                        // For a reference item, the SMObject is the target class's meta property
                        // whose name equals ReferencePropertyName; when no property matches,
                        // SMObject is null.
                        MetaProperty mp = vi.TargetMetaClass().AllMetaProperties.FirstOrDefault(
                            m => m != null && m.Name != null
                            && m.Name.Equals((vi as ReferenceViewItem)?.ReferencePropertyName));
                        
                        smVi.SMObject = mp == null ? null : CommonAccess.SmartModelFactory.CreateMetaPropertySmartModel(mp);
                    }
                    else
                        continue;

                    // The Contains check avoids adding a connection that the collection already
                    // treats as equal.
                    if (!smCtx.AllConnections.Contains(smVi))
                        smCtx.AllConnections.Add(smVi);
                }
            }
        }

        /// <summary>
        /// Replaces InfraQueries with the queries related to the context itself, not to its view,
        /// through the infrastructure-query relationship; the steps match LoadRootQueries.
        /// </summary>
        protected void LoadInfraQueries(CYVIVEXEnvironment environment, Context ctx, SMContext smCtx)
        {
            Relationship rel_infra_query = null;
            environment.TryGetCustomizedSystemObject<Relationship>(SystemObjects.MC___RELATION__CONTEXTSCOPE_INFRASTRUCTURE_QUERY, out rel_infra_query);

            CYVIVEXClassList<RelationalObject> related = ctx.RelatesTo(rel_infra_query);


            smCtx.InfraQueries.Clear();
            foreach (RelationalObject rel_obj in related)
            {
                Query desc = (Query)rel_obj;

                SMMetaClass smMC = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(desc.FilterClass);
                SMQuery smQuery = CommonAccess.SmartModelFactory.CreateQuerySmartModel(desc, smMC);

                smCtx.InfraQueries.Add(smQuery);
            }
        }

        /// <summary>
        /// Replaces InfrastructureObjects with scoped instances for the content objects related to
        /// the context through the infrastructure-object relationship.
        /// </summary>
        protected void LoadInfraInstances(CYVIVEXEnvironment environment, Context ctx, SMContext smCtx)
        {
            Relationship rel_infra_object = null;
            environment.TryGetCustomizedSystemObject<Relationship>(SystemObjects.MC___RELATION__CONTEXTSCOPE_INFRASTRUCTURE_OBJECT, out rel_infra_object);

            CYVIVEXClassList<RelationalObject> related = ctx.RelatesTo(rel_infra_object);


            smCtx.InfrastructureObjects.Clear();
            foreach (RelationalObject rel_obj in related)
            {
                // Related objects that are not ContentClass are ignored.
                if (rel_obj is ContentClass)
                {
                    ContentClass cc = (ContentClass)rel_obj;
                    IContextScope suitableScope = ctx.FindSuitableScope(cc);
                    // Only objects whose best-fitting scope is a MetaClassScope are kept; an
                    // object that falls into a query scope, or into no scope, is left out.
                    if (suitableScope != null && suitableScope is MetaClassScope)
                    {
                        SMMetaClass smMC = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(cc.MetaClass);
                        SMInstance smInst = CommonAccess.SmartModelFactory.CreateInstanceSmartModel(cc, smMC);

                        SMMetaClass smMCS = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(((MetaClassScope)suitableScope).TargetMetaClass);
                        SMScopedMetaClass smScope = CommonAccess.SmartModelFactory.CreateScopedMetaClassSmartModel((MetaClassScope)suitableScope, smMCS);
                        // Each scope model built here is a new object tied to this context, apart
                        // from the instances in AllScopes.
                        smScope.Context = smCtx;
                        SMScopedInstance smScopedInstance = CommonAccess.SmartModelFactory.CreateScopedInstanceSmartModel(smInst, smScope);
                        smCtx.InfrastructureObjects.Add(smScopedInstance);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a scoped model to AllScopes for each context item that is a MetaClassScope with a
        /// target class or a QueryScope with a query instance; scopes missing those are skipped.
        /// </summary>
        protected void LoadAllScopes(CYVIVEXEnvironment environment, Context ctx, SMContext smCtx, View view)
        {
            List<IContextScope> scopes = ctx.ContextItems();

            foreach (IContextScope contextScope in scopes)
            {
                if (contextScope is MetaClassScope && ((MetaClassScope)contextScope).TargetMetaClass != null)
                {
                    SMMetaClass smMC = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(((MetaClassScope)contextScope).TargetMetaClass);
                    SMScopedMetaClass smScope = CommonAccess.SmartModelFactory.CreateScopedMetaClassSmartModel(contextScope as MetaClassScope, smMC);
                    smScope.Context = smCtx;
                    // Unlike the query loaders, this does not clear AllScopes, so the Contains
                    // check is what prevents duplicates.
                    if (!smCtx.AllScopes.Contains(smScope))
                        smCtx.AllScopes.Add(smScope);
                }
                else if (contextScope is QueryScope && ((QueryScope)contextScope).QueryInstance != null)
                {
                    SMQuery smQuery = CommonAccess.SmartModelFactory.CreateQuerySmartModel(((QueryScope)contextScope).QueryInstance);
                    SMScopedQuery smScope = CommonAccess.SmartModelFactory.CreateScopedQuerySmartModel(contextScope as QueryScope, smQuery);
                    smScope.Context = smCtx;
                    if (!smCtx.AllScopes.Contains(smScope))
                        smCtx.AllScopes.Add(smScope);
                }
            }
        }

        /// <summary>
        /// For each root object of the view, finds the scope the context picks for it, marks that
        /// scope as a root scope, and records the object as a scoped root instance.
        /// </summary>
        protected void LoadRootScopesAndInstances(CYVIVEXEnvironment environment, Context ctx, SMContext smCtx, View view)
        {
            CYVIVEXClassList<ContentClass> roots = view.RootObjects();
            foreach (ContentClass rootObj in roots)
            {
                IContextScope rootScope = ctx.FindSuitableScope(rootObj);
                ISMContextScope iSMScope = null;
                if (rootScope !=null)
                    iSMScope = smCtx.AllScopes.Find(m => m.UBIKID == rootScope.UID);
                if (iSMScope != null) 
                {
                    if (!smCtx.RootScopes.Contains(iSMScope))
                        smCtx.RootScopes.Add(iSMScope);
                    
                    SMMetaClass smRootMC = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(rootObj.MetaClass);
                    SMInstance smRootInst = CommonAccess.SmartModelFactory.CreateInstanceSmartModel(rootObj, smRootMC);

                    // For a query scope the "as" cast gives null, so the scoped instance is built
                    // without a meta-class scope.
                    SMScopedInstance smScopedInstance = CommonAccess.SmartModelFactory.CreateScopedInstanceSmartModel(smRootInst, iSMScope as SMScopedMetaClass);

                    // Root objects are de-duplicated with FindSoftEquivalent rather than by
                    // reference.
                    if (smCtx.RootObjects.FindSoftEquivalent(smScopedInstance) == null)
                        smCtx.RootObjects.Add(smScopedInstance);
                }
            }

        }

        /// <summary>
        /// Creates a new context from the smart model's UBIKID, name and namespace.
        /// </summary>
        protected override Context Create(CYVIVEXEnvironment environment, SMContext sm)
        {
            return CreateContext(environment, sm.UBIKID, sm.Name, sm.Namespace);
        }

        /// <summary>
        /// Syncs the view's related view items with AllConnections: matched items are updated,
        /// unmatched ones are unlinked from the view, and connections left over are created as new
        /// items.
        /// </summary>
        protected void SaveAllConnections(CYVIVEXEnvironment environment, SMContext smCtx, Context ctx)
        {
            View ctxView = (View)ctx.View;
            if (ctxView != null)
            {
                IEnumerable<RelatedViewItem> viewItems = ctxView.ViewItems().OfType<RelatedViewItem>();
                Relationship viewItemRelation;
                environment.TryGetCustomizedSystemObject<Relationship>(SystemObjects.MC___RELATION__RIGIDVIEW_IMPLEMENTS_VIEWITEM, out viewItemRelation);
                // Compare common viewItems by their attributes
                SMCollection<SMScopedConnection> newConnections = new SMCollection<SMScopedConnection>(smCtx.AllConnections, true);
                foreach (RelatedViewItem item in viewItems)
                {
                    // The first connection that DescribesViewItem accepts wins; because of the
                    // loose name rule, an unnamed connection can claim a differently named item
                    // with the same classes and kind.
                    SMScopedConnection sameConnection = newConnections.Find(c => DescribesViewItem(c, item));

                    if (sameConnection != null)
                    {
                        SaveViewItemAndDependencies(environment, ctxView, viewItemRelation, sameConnection, ctx);
                        // Removing the match stops it from being created again in the second loop
                        // and from matching another item.
                        newConnections.Remove(sameConnection);
                    }
                    else
                    {
                        // An unmatched item is only unlinked from the view here; the item object
                        // itself is not deleted.
                        ctxView.RemoveRelation(viewItemRelation, item);
                        ctxView.Save();
                    }                    
                }

                // Add new viewItems
                foreach (SMScopedConnection smVi in newConnections)
                    SaveViewItemAndDependencies(environment, ctxView, viewItemRelation, smVi, ctx);
            }            
        }

        /// <summary>
        /// Treats null, empty and whitespace-only strings alike, e.g. "  " gives true.
        /// </summary>
        protected bool IsNullOrEmpty(string str)
        {
            return str == null || str.Trim() == "";
        }

        /// <summary>
        /// A connection describes an item when identity fits (same UID, either name blank, or equal
        /// names), the parent and child class names equal the item's defined and target class
        /// names, and both agree on relation versus reference. Example: connection "C" with
        /// Pump→Valve matches an unnamed relation item Pump→Valve, but not a reference item with
        /// those classes.
        /// </summary>
        protected bool DescribesViewItem(SMScopedConnection c, RelatedViewItem item)
        {
            return ((item.UID.Equals(c.UBIKID) || IsNullOrEmpty(c.Name) || IsNullOrEmpty(item.Name) || c.Name == item.Name)
                    && item.DefinedMetaClass?.Name != null
                    && item.DefinedMetaClass.Name.Equals(c.Parent?.Name)
                    && item.TargetMetaClass()?.Name != null
                    && item.TargetMetaClass().Name.Equals(c.Child?.Name)
                    && c.UsesRelation == (item is RelationViewItem));
        }

        /// <summary>
        /// Resolves or creates the parent and child meta classes, obtains the backing relationship
        /// or reference property, finds or creates a matching view item, copies the connection's
        /// name, namespace and description onto it, and links and saves it on the view.
        /// </summary>
        private void SaveViewItemAndDependencies(CYVIVEXEnvironment environment, View view, Relationship viewItemRelation, SMScopedConnection childConnection, Context ctx)
        {
            // A connection without a parent or child class is ignored.
            if (childConnection?.Parent == null
                || childConnection?.Child == null) {
                //null - OK, do nothing (defensive programming)
            }
            else {
                RelatedViewItem viewItemToBeSaved = null;
                MetaClass parent = null;
                MetaClass child = null;

                //make sure the referenced (or new from smModel) smModel.MetaClasses are in the database!
                parent = FindMetaClass(environment, childConnection.Parent?.UBIKID, childConnection.Parent?.Name, childConnection.Parent?.IsSystemObject);
                if (parent == null)
                {
                    parent = CreateMetaClass(environment, childConnection.Parent.UBIKID, childConnection.Parent.Name, childConnection.Parent.Namespace, childConnection.Parent.Parent == null);
                }

                child = FindMetaClass(environment, childConnection.Child?.UBIKID, childConnection.Child?.Name, childConnection.Child?.IsSystemObject);
                if (child == null)
                {
                    child = CreateMetaClass(environment, childConnection.Child.UBIKID, childConnection.Child.Name, childConnection.Child.Namespace, childConnection.Child.Parent == null);
                }
                
                if (parent !=null && child != null)
                {
                    if (childConnection.UsesRelation)
                    {
                        Relationship rel;
                        // An explicit SMRelation is resolved through its own left and right
                        // classes; without one, a generated relation from parent to child is used.
                        if (childConnection.SMObject is SMRelation)
                        {
                            SMRelation smRel = childConnection.SMObject as SMRelation;
                            MetaClass leftMC = FindMetaClass(environment, smRel.LeftTargetMetaClass.UBIKID, smRel.LeftTargetMetaClass.Name, smRel.LeftTargetMetaClass.IsSystemObject);
                            MetaClass rightMC = FindMetaClass(environment, smRel.RightTargetMetaClass.UBIKID, smRel.RightTargetMetaClass.Name, smRel.RightTargetMetaClass.IsSystemObject);
                            rel = GetOrCreateRelation(environment, smRel.UBIKID, smRel.Name, smRel.Namespace, leftMC, rightMC);
                        }
                        else
                        {
                            rel = GetOrCreateRelation(environment, parent, child);
                        }

                        // If no relationship could be found or created, nothing is saved for this
                        // connection.
                        if (rel != null)
                        {
                            MetaClass relationViewItemMC;
                            environment.TryGetCustomizedSystemObject<MetaClass>(SystemObjects.MC___METACLASS__RELATIONVIEWITEM, out relationViewItemMC);
                            // An existing relation item is reused if possible; only a newly
                            // created one gets the parent, the relationship and
                            // EvaluateRelationReverse set to false.
                            RelationViewItem viRelation = FindRelationViewItem(environment, childConnection, view);
                            if (viRelation == null)
                            {
                                viRelation = (RelationViewItem)relationViewItemMC.CreateNewInstance();
                                viRelation.DefinedMetaClass = parent;
                                viRelation.EvaluateRelationReverse = false;
                                viRelation.Relationship = rel;
                            }

                            viewItemToBeSaved = viRelation;
                        }
                    }
                    else
                    {
                        MetaProperty mpAcmRef;
                        // An explicit meta property is only looked up; without one, a generated
                        // reference property is created on the child and its meta reference is
                        // pointed at the parent.
                        if (childConnection.SMObject is SMMetaProperty)
                            mpAcmRef = FindMetaProperty(environment, childConnection.SMObject.UBIKID, childConnection.SMObject.Name);
                        else
                        {
                            mpAcmRef = GetOrCreateReferenceMetaProperty(environment, parent, child);
                            AdjustMetaReference(environment, parent, mpAcmRef);
                        }

                        if (mpAcmRef != null)
                        {
                            MetaClass mc;
                            environment.TryGetCustomizedSystemObject<MetaClass>(SystemObjects.MC___METACLASS__REFERENCEVIEWITEM, out mc);
                            ReferenceViewItem viRef = FindReferenceViewItem(environment, childConnection, view);
                            // A new reference item is evaluated in reverse and names the reference
                            // property, so the parent finds children through the property held on
                            // the child class.
                            if (viRef == null)
                            {
                                viRef = (ReferenceViewItem)mc.CreateNewInstance();
                                viRef.DefinedMetaClass = parent;
                                viRef.ChildrenMetaClassType = child;
                                viRef.EvaluateRelationReverse = true;
                                viRef.ReferencePropertyName = mpAcmRef.Name;
                            }

                            viewItemToBeSaved = viRef;
                        }
                    }

                    if (viewItemToBeSaved != null)
                    {
                        // These fields are written on reused items too, so the connection's name
                        // overwrites the stored item's name.
                        viewItemToBeSaved.Name = childConnection.Name;
                        viewItemToBeSaved.Namespace = childConnection.Namespace;
                        viewItemToBeSaved.Description = childConnection.Description;
                        // The item is linked to the view before both are saved, the item first.
                        view.AddRelation(viewItemRelation, viewItemToBeSaved);
                        viewItemToBeSaved.Save();
                        view.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Points the meta property's MetaReference at a shared Reference named "REF_GENERATED_"
        /// plus the class name, e.g. "REF_GENERATED_Pump", creating it in namespace "GENERATED" if
        /// absent.
        /// </summary>
        protected void AdjustMetaReference(CYVIVEXEnvironment environment, MetaClass mc, MetaProperty mpAcmRef)
        {
            MetaClass refMC;
            environment.TryGetCustomizedSystemObject<MetaClass>(SystemObjects.MC___REFERENCE, out refMC);

            string refName = "REF_GENERATED_" + mc.Name;
            Reference acmRef = (Reference)refMC.AllInstances(refName).FirstOrDefault();
            if (acmRef == null)
            {
                acmRef = (Reference)refMC.CreateNewInstance();
                acmRef.Name = refName;
                acmRef.Namespace = "GENERATED";
                acmRef.TargetMetaClass = mc;
                acmRef.Save();
            }
            else
            {
                // An existing reference is retargeted to mc and saved again, so the reference
                // always ends up aiming at the given class.
                acmRef.TargetMetaClass = mc;
                acmRef.Save();
            }

            mpAcmRef.MetaReference = acmRef;
            mpAcmRef.Save();
        }

        /// <summary>
        /// Returns the reference property named "LNK_GENERATED_" plus the parent class name on the
        /// child class, e.g. "LNK_GENERATED_Pump" on Valve for a Pump→Valve connection.
        /// </summary>
        protected MetaProperty GetOrCreateReferenceMetaProperty(CYVIVEXEnvironment environment, MetaClass mc, MetaClass childMC)
        {
            string mpRefName = "LNK_GENERATED_" + mc.Name;
            MetaProperty mpAcmRef = childMC.AllMetaProperties.Find(
                mp => mpRefName.Equals(mp.Name));

            if (mpAcmRef == null)
            {
                MetaClass mpMC;
                environment.TryGetCustomizedSystemObject<MetaClass>(SystemObjects.MC___METAPROPERTY, out mpMC);
                // Before creating one, an existing meta property with that name anywhere is
                // reused, so several child classes can share one generated property.
                mpAcmRef = (MetaProperty)mpMC.AllInstances(mpRefName).FirstOrDefault();
                if (mpAcmRef == null)
                {
                    mpAcmRef = (MetaProperty)mpMC.CreateNewInstance();
                    mpAcmRef.Name = mpRefName;
                    mpAcmRef.PropertyType = PropertyTypes.Reference;
                    mpAcmRef.Namespace = "GENERATED";
                }
                // The property is attached to the child and both are saved only when the child
                // lacked it.
                childMC.AddMetaProperty(mpAcmRef);
                mpAcmRef.Save();
                childMC.Save();
            }
            return mpAcmRef;
        }

        /// <summary>
        /// Among the parent's reference items in the view, returns one with the same UID or name
        /// and the child as target; otherwise it falls back to the last item seen that targets the
        /// child, or null.
        /// </summary>
        protected ReferenceViewItem FindReferenceViewItem(CYVIVEXEnvironment environment, SMScopedConnection smVi, View view)
        {
            MetaClass parent = FindMetaClass(environment, smVi.Parent.UBIKID, smVi.Parent.Name, smVi.Parent.IsSystemObject);
            MetaClass child = FindMetaClass(environment, smVi.Child.UBIKID, smVi.Child.Name, smVi.Child.IsSystemObject);
            List<ReferenceViewItem> refItems = FindReferenceViewItems(environment, parent, view);

            ReferenceViewItem matchingRefItem = null;
            foreach (ReferenceViewItem refItem in refItems)
            {
                if ((refItem.UID.Equals(smVi.UBIKID) || (refItem.Name != null && refItem.Name.Equals(smVi.Name)))
                    && child.Equals(refItem.TargetMetaClass()))
                    return refItem;
                else if (child.Equals(refItem.TargetMetaClass()))
                    matchingRefItem = refItem;
            }
            
            return matchingRefItem;
        }

        /// <summary>
        /// Finds or creates the relation from mc to childMC; the generated name is "REL_GENERATED_"
        /// plus both class names, e.g. "REL_GENERATED_Pump_Valve".
        /// </summary>
        protected Relationship GetOrCreateRelation(CYVIVEXEnvironment environment, MetaClass mc, MetaClass childMC)
        {
            string relationName = "REL_GENERATED_" + mc.Name + "_" + childMC.Name;
            CYVIVEXClassList<Relationship> rels = environment.CYVIVEXDataFactory().RelationsByMetaClass(mc);
            Relationship rel_outgoing = null;
            Relationship rel_other = null;
            foreach (Relationship r in rels)
            {
                // A relation with the generated name is taken at once and ends the search.
                if (relationName == r.Name)
                {
                    rel_outgoing = r;
                    break;
                }
                else if (mc.Equals(r.TargetTypeLeft)
                    && childMC.Equals(r.TargetTypeRight))
                    rel_other = r;
            }

            if (rel_outgoing == null && rel_other != null)
                rel_outgoing = rel_other;

            if (rel_outgoing == null)
            {
                MetaClass relationMC;
                environment.TryGetCustomizedSystemObject<MetaClass>(SystemObjects.MC___RELATION, out relationMC);
                // When the relation meta class cannot be resolved, null is returned and the caller
                // saves no view item.
                if (relationMC != null)
                {
                    rel_outgoing = (Relationship)relationMC.CreateNewInstance();
                    rel_outgoing.Name = relationName;
                    rel_outgoing.Namespace = "GENERATED";
                    rel_outgoing.SetLinkedObject(SystemStrings.LINKOBJ___RELATION__TARGETTYPELEFT, mc);
                    rel_outgoing.SetLinkedObject(SystemStrings.LINKOBJ___RELATION__TARGETTYPERIGHT, childMC);
                    MetaClass edtCardinality = null;
                    // A newly created relation gets the any-to-any cardinality.
                    environment.TryGetCustomizedSystemObject<MetaClass>(SystemObjects.MC___EDTON_ANYTOANY, out edtCardinality);
                    rel_outgoing.SetLinkedObject(SystemStrings.LINKOBJ___RELATION__RELATIONCARDINALITY, edtCardinality);
                    rel_outgoing.Save();
                }
            }

            return rel_outgoing;
        }

        /// <summary>
        /// Same matching rules as FindReferenceViewItem, applied to the parent's relation items in
        /// the view.
        /// </summary>
        protected RelationViewItem FindRelationViewItem(CYVIVEXEnvironment environment, SMScopedConnection smVi, View view)
        {
            MetaClass parent = FindMetaClass(environment, smVi.Parent.UBIKID, smVi.Parent.Name, smVi.Parent.IsSystemObject);
            MetaClass child = FindMetaClass(environment, smVi.Child.UBIKID, smVi.Child.Name, smVi.Child.IsSystemObject);
            List<RelationViewItem> relItems = FindRelationViewItems(environment, parent, view);

            RelationViewItem matchingActualRelItem = null;
            foreach (RelationViewItem relItem in relItems)
            {
                if ((relItem.UID.Equals(smVi.UBIKID)
                    || (relItem.Name != null && relItem.Name.Equals(smVi.Name)))
                    && child.Equals(relItem.TargetMetaClass()))
                    return relItem;
                else if (child.Equals(relItem.TargetMetaClass()))
                    matchingActualRelItem = relItem;
            }

            return matchingActualRelItem;
        }

        /// <summary>
        /// Keeps placeholder root instances in line with RootScopes: dummies for scopes that are
        /// gone, or whose class already has more than one root, are unlinked and deleted, and
        /// meta-class scopes without any root get a new dummy.
        /// </summary>
        protected void SaveRootScopes(CYVIVEXEnvironment environment, SMContext ctxSM, Context ctx)
        {
            View ctxView = (View)ctx.View;

            if (ctxView != null)
            {
                //Root Scopes
                Relationship logical_roots = null;
                environment.TryGetCustomizedSystemObject<Relationship>(SystemObjects.MC___RELATION__RIGIDVIEW_LOGICALROOT_OBJECT, out logical_roots);

                // The roots are read once here; dummies created later in this method are not added
                // to this list.
                List<ContentClass> existingRoots = ctxView.RelatesTo(SystemObjects.MC___RELATION__RIGIDVIEW_LOGICALROOT_OBJECT).ConvertToContents();

                List<ContentClass> existingDummies = existingRoots.FindAll(cc => cc.Name != null && cc.Name.StartsWith(ROOT_SCOPE_DUMMY_PREFIX));
                List<ISMContextScope> newRootScopes = new List<ISMContextScope>(ctxSM.RootScopes);
                // root scopes with metaClass builds the rootObjects (instances)

                // Check if existing roots exist in the given rootScope List
                // and compare possible existing root scope with an existing relation


                //Dummies
                foreach (ContentClass existingDummy in existingDummies)
                {
                    // A dummy belongs to the root scope whose name follows the dummy prefix.
                    ISMContextScope correspondingRootScope = newRootScopes.Find(
                        m => existingDummy.Name.Equals(ROOT_SCOPE_DUMMY_PREFIX + m.Name));

                    //title: If the dummy does not match any scope then it is obsolete               
                    if (correspondingRootScope == null)
                    {
                        ctxView.RemoveRelation(logical_roots, existingDummy);
                        ctxView.Save();
                        // Removed dummies are unlinked from the view, then deleted and saved, so
                        // the deletion is stored.
                        existingDummy.Delete();
                        existingDummy.Save();
                        continue;
                    }

                    //title: If the dummy's metaClass is abstract compared to the scope's metaClass, then it is obsolete

                    if (correspondingRootScope is SMScopedMetaClass)
                    {
                        SMScopedMetaClass smScopedMetaClass = (SMScopedMetaClass)correspondingRootScope;

                        MetaClass mc = FindMetaClass(environment, smScopedMetaClass.SMObject.UBIKID, smScopedMetaClass.SMObject.Name, smScopedMetaClass.SMObject.IsSystemObject);

                        //retrieve all root objects of type mcs or a derivate, listed in this view

                        List<ContentClass> subRootObjects = new List<ContentClass>();
                        // When the scope's meta class cannot be found, the list stays empty and
                        // the dummy is kept.
                        if (mc != null)
                            subRootObjects.AddRange(existingRoots.FindAll(cc => cc.MetaClass.IsDerivateOf(mc)));
                        //title: If there are at least two instances of the same type or a derivate in the rootlist, then remove the dummies
                        if (subRootObjects.Count > 1)
                        {
                            ctxView.RemoveRelation(logical_roots, existingDummy);
                            ctxView.Save();
                            existingDummy.Delete();
                            existingDummy.Save();
                        }

                        // A scope that already has a dummy is taken off the list, whether or not
                        // that dummy was just removed, so the second loop does not create another
                        // one.
                        newRootScopes.Remove(correspondingRootScope);
                    }
                    else if (correspondingRootScope is SMScopedQuery)
                    {
                    }
                }


                //MetaClassScopes
                foreach (ISMContextScope iscope in newRootScopes)
                {
                    if (iscope is SMScopedMetaClass)
                    {
                        SMScopedMetaClass smScopedMetaClass = (SMScopedMetaClass)iscope;

                        SMMetaClass parent = smScopedMetaClass.SMObject;
                        // The stored MetaClassScope is only looked up, never created, so a scope
                        // not yet in the database gets no dummy.
                        MetaClassScope acmMCScope = FindMetaClassScope(environment, smScopedMetaClass.UBIKID, smScopedMetaClass.Name, parent?.Name);
                        MetaClass mc = acmMCScope != null ? acmMCScope.TargetMetaClass : null;

                        //title: Add the new root scopes, given through smModel rootObjects list
                        //title: N.B.: at the moment the adding only is applied to metaclassScopes
                        if (mc != null)
                        {
                            //retrieve all root objects of type mcs or a derivate, listed in this view
                            List<ContentClass> subRootObjects = new List<ContentClass>();
                            if (mc != null)
                                subRootObjects.AddRange(existingRoots.FindAll(cc => cc.MetaClass.IsDerivateOf(mc)));

                            //title: Add only if there are not any instances of the same type or a derivate in the rootlist                          
                            if (subRootObjects.Count == 0)
                            {
                                ContentClass acmNewDummy = (ContentClass)mc.CreateNewInstance();
                                if (acmNewDummy != null)
                                {
                                    acmNewDummy.Name = ROOT_SCOPE_DUMMY_PREFIX + acmMCScope.Name;
                                    acmNewDummy.Save();

                                    ctxView.AddRelation(logical_roots, acmNewDummy);
                                    ctxView.Save();

                                    SMInstance smDummy = CommonAccess.SmartModelFactory.CreateInstanceSmartModel(acmNewDummy, parent);
                                    SMScopedInstance smScopedDummy = CommonAccess.SmartModelFactory.CreateScopedInstanceSmartModel(smDummy, smScopedMetaClass);

                                    // The dummy is added to the smart model's RootObjects only if
                                    // no root object there already uses an equivalent scope, so
                                    // SaveRootObjects sees it afterwards.
                                    if (ctxSM.RootObjects.FirstOrDefault(m => m.MetaClassScope.SoftEquals(iscope)) == null)
                                        ctxSM.RootObjects.Add(smScopedDummy);
                                }
                            }
                        }
                    }
                    else if (iscope is SMScopedQuery)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Syncs the context's scope relations with AllScopes by name: unmatched existing scopes
        /// are unlinked, and remaining smart-model scopes are linked only if a stored scope can be
        /// found.
        /// </summary>
        protected void SaveAllScopes(CYVIVEXEnvironment environment, SMObject ctxSM, Context ctx)
        {
            Relationship rel_ctx_scope;
            environment.TryGetCustomizedSystemObject<Relationship>(SystemObjects.MC___RELATION__CONTEXT_CONTEXTSCOPE, out rel_ctx_scope);

            List<ISMContextScope> iscopes = new List<ISMContextScope>(((SMContext)ctxSM).AllScopes);

            // Each context item is cast to ContextScope by the foreach, and matching uses names
            // only.
            foreach (ContextScope existingScope in ctx.ContextItems())
            {
                ISMContextScope correspondingScope = iscopes.Find(
                    m => existingScope.Name.Equals(m.Name));

                if (correspondingScope == null)
                {
                    ctx.RemoveRelation(rel_ctx_scope, existingScope);
                    // Only the removed scope is saved here, not the context.
                    existingScope.Save();
                }
                else
                {
                    iscopes.Remove(correspondingScope);
                }
            }

            foreach (ISMContextScope iscope in iscopes)
            {
                if (iscope is SMScopedMetaClass)
                {
                    SMScopedMetaClass smScopedMetaClass = (SMScopedMetaClass)iscope;

                    SMMetaClass smParent = smScopedMetaClass.SMObject;
                    // Scopes are never created here; a scope that cannot be found is skipped
                    // without notice.
                    MetaClassScope acmMCScope = FindMetaClassScope(environment, smScopedMetaClass.UBIKID, smScopedMetaClass.Name, smParent?.Name);

                    if (acmMCScope != null)
                    {
                        ctx.AddRelation(rel_ctx_scope, acmMCScope);
                        acmMCScope.Save();
                    }
                }
                else if (iscope is SMScopedQuery)
                {
                    QueryScope acmQueryScope = FindQueryScope(environment, iscope.UBIKID, iscope.Name);

                    if (acmQueryScope != null)
                    {
                        ctx.AddRelation(rel_ctx_scope, acmQueryScope);
                        acmQueryScope.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Syncs the view's root-query relations with RootQueries by name; new entries are linked
        /// only when an existing Query is found.
        /// </summary>
        protected void SaveRootQueries(CYVIVEXEnvironment environment, SMContext ctxSM, Context ctx)
        {
            Relationship rel_rigidview_query;
            environment.TryGetCustomizedSystemObject<Relationship>(SystemObjects.MC___RELATION__RIGIDVIEW_ROOTQUERY_QUERY, out rel_rigidview_query);

            // Unlike SaveAllConnections, this does not check the view for null.
            View view = (View)ctx.View;

            CYVIVEXClassList<RelationalObject> existingDescriptors = view.RelatesTo(rel_rigidview_query);
            SMCollection<SMQuery> participationDescriptors
                = new SMCollection<SMQuery>(ctxSM.RootQueries, true);

            foreach (RelationalObject existingItem in existingDescriptors)
            {
                SMQuery matchingDesc = participationDescriptors.Find(
                    m => existingItem.Name.Equals(m.Name));

                if (matchingDesc == null)
                {
                    view.RemoveRelation(rel_rigidview_query, existingItem);
                    existingItem.Save();
                }
                else
                {
                    participationDescriptors.Remove(matchingDesc);
                }
            }

            foreach (SMQuery desc in participationDescriptors)
            {
                Query acmDesc = FindQuery(environment, desc.UBIKID, desc.Name);

                if (acmDesc != null)
                {
                    view.AddRelation(rel_rigidview_query, acmDesc);
                    acmDesc.Save();
                }
            }
        }

        /// <summary>
        /// Same reconciliation as SaveRootQueries, but on the context's infrastructure-query
        /// relation and InfraQueries.
        /// </summary>
        protected void SaveInfraQueries(CYVIVEXEnvironment environment, SMContext ctxSM, Context ctx)
        {
            Relationship rel_ctx_query;
            environment.TryGetCustomizedSystemObject<Relationship>(SystemObjects.MC___RELATION__CONTEXTSCOPE_INFRASTRUCTURE_QUERY, out rel_ctx_query);

            CYVIVEXClassList<RelationalObject> existingQueries = ctx.RelatesTo(rel_ctx_query);
            SMCollection<SMQuery> newQueries
                = new SMCollection<SMQuery>(ctxSM.InfraQueries, true);

            foreach (RelationalObject existingItem in existingQueries)
            {
                SMQuery matchingQuery = newQueries.Find(
                    m => existingItem.Name.Equals(m.Name));

                if (matchingQuery == null)
                {
                    ctx.RemoveRelation(rel_ctx_query, existingItem);
                    existingItem.Save();
                }
                else
                {
                    newQueries.Remove(matchingQuery);
                }
            }

            foreach (SMQuery query in newQueries)
            {
                Query acmDesc = FindQuery(environment, query.UBIKID, query.Name);

                if (acmDesc != null)
                {
                    ctx.AddRelation(rel_ctx_query, acmDesc);
                    acmDesc.Save();
                }
            }
        }
        /// <summary>
        /// Scopes go first, then root scopes; SaveRootScopes can add dummy entries to RootObjects,
        /// which SaveRootObjects then writes to the view, so that call must stay after it.
        /// </summary>
        protected override void SaveDependencies(CYVIVEXEnvironment environment, SMContext smartModel, Context instance)
        {
            // the order is important!

            //load priori scope:
            //save all scopes
            SaveAllScopes(environment, smartModel, instance);
            //save root scopes
            SaveRootScopes(environment, smartModel, instance);

            //save all connections
            SaveAllConnections(environment, smartModel, instance);

            // Root and infrastructure queries depend only on existing Query objects, not on the
            // scopes saved above.
            SaveRootQueries(environment, smartModel, instance);

            SaveInfraQueries(environment, smartModel, instance);

            //save root objects
            SaveRootObjects(environment, smartModel, instance);

            // Infrastructure objects are saved last and end by saving the context.
            SaveInfraObjects(environment, smartModel, instance);
        }

        /// <summary>
        /// Syncs the context's infrastructure relation with InfrastructureObjects by UID; removals
        /// and additions are stored by the single ctx.Save at the end.
        /// </summary>
        protected void SaveInfraObjects(CYVIVEXEnvironment environment, SMContext smCtx, Context ctx)
        {
            Relationship rel_ctx_infra;
            environment.TryGetCustomizedSystemObject<Relationship>(SystemObjects.MC___RELATION__CONTEXTSCOPE_INFRASTRUCTURE_OBJECT, out rel_ctx_infra);

            CYVIVEXClassList<ContentClass> existingInfra = ctx.Infrastructure();
            SMCollection<SMScopedInstance> newInfra
                = new SMCollection<SMScopedInstance>(smCtx.InfrastructureObjects, true);

            foreach (ContentClass cc in existingInfra)
            {
                SMScopedInstance matchingInfra = newInfra.Find(
                    m => m.UBIKID == cc.UID);

                if (matchingInfra == null)
                {
                    ctx.RemoveRelation(rel_ctx_infra, cc);
                }
                else
                {
                    newInfra.Remove(matchingInfra);
                }
            }

            foreach (SMScopedInstance instInfra in newInfra)
            {
                if (instInfra.SMObject != null && instInfra.SMObject.MetaClass != null)
                {
                    MetaClass mcInfra = FindMetaClass(environment, instInfra.SMObject.MetaClass.UBIKID, instInfra.SMObject.MetaClass.Name, instInfra.SMObject.MetaClass.IsSystemObject);
                    if (mcInfra != null)
                    {
                        // The object is looked up by its meta class and the scoped instance's
                        // UBIKID; anything that is not a ContentClass is not linked.
                        BaseClass contInfra = environment.CYVIVEXDataFactory().GetBaseObject(mcInfra, instInfra.UBIKID);
                        if (contInfra is ContentClass)
                            ctx.AddRelation(rel_ctx_infra, (ContentClass)contInfra);
                    }
                }
            }
            ctx.Save();
        }

        /// <summary>
        /// Syncs the view's logical-root relation with RootObjects by UID, and saves the view once
        /// at the end.
        /// </summary>
        protected void SaveRootObjects(CYVIVEXEnvironment environment, SMContext smCtx, Context ctx)
        {
            Relationship rel_logic_object;
            environment.TryGetCustomizedSystemObject<Relationship>(SystemObjects.MC___RELATION__RIGIDVIEW_LOGICALROOT_OBJECT, out rel_logic_object);

            View view = (View)ctx.View;
            if (view != null)
            {
                CYVIVEXClassList<ContentClass> existingRoots = view.RootObjects();
                SMCollection<SMScopedInstance> newRoots
                    = new SMCollection<SMScopedInstance>(smCtx.RootObjects, true);

                foreach (ContentClass cc in existingRoots)
                {
                    SMScopedInstance matchingRoot = newRoots.Find(
                        m => m.UBIKID == cc.UID);

                    if (matchingRoot == null)
                    {
                        view.RemoveRelation(rel_logic_object, cc);
                    }
                    else
                    {
                        newRoots.Remove(matchingRoot);
                    }
                }

                foreach (SMScopedInstance instRoot in newRoots)
                {
                    if (instRoot.SMObject != null && instRoot.SMObject.MetaClass != null)
                    {
                        MetaClass mcRoot = FindMetaClass(environment, instRoot.SMObject.MetaClass.UBIKID, instRoot.SMObject.MetaClass.Name, instRoot.SMObject.MetaClass.IsSystemObject);
                        if (mcRoot != null)
                        {
                            // Unlike SaveInfraObjects, the lookup uses the UBIKID of the wrapped
                            // instance rather than that of the scoped instance.
                            BaseClass contRoot = environment.CYVIVEXDataFactory().GetBaseObject(mcRoot, instRoot.SMObject.UBIKID);
                            if (contRoot is ContentClass)
                                view.AddRelation(rel_logic_object, (ContentClass)contRoot);
                        }
                    }
                }

                view.Save();
            }
        }

        /// <summary>
        /// After the base save, gives the context a view looked up by name only (the Guid argument
        /// is null), and creates it in namespace "GENERATED" when none exists.
        /// </summary>
        protected override void SaveDetails(CYVIVEXEnvironment environment, Context instance, SMContext smartModel)
        {
            base.SaveDetails(environment, instance, smartModel);

            string viewName = smartModel.ViewName;
            // A smart model without a ViewName shares the view named "VIEW_GENERATED".
            if (viewName == null)
                viewName = "VIEW_GENERATED";

            View viewToBeSaved = FindView(environment, new Guid?(), viewName);

            if (viewToBeSaved == null)
            {
                viewToBeSaved = CreateView(environment, new Guid?(), viewName, "GENERATED");
                viewToBeSaved.Save();
            }

            instance.View = viewToBeSaved;
        }
    }
}
