/*
 * Merges two situations of smart models, a major side and a minor side, into a new situation, and
 * builds change merging and cloning on top of that merge. Merge packs the inputs and options into
 * a MergeArguments object, and every step shares its ResultingModels and RemovedModels
 * collections; the new situation is read from those collections, not from what MergeLists returns.
 * MergeLists walks the models type by type and pairs equivalents. MergeModel decides whether a
 * pair is dropped, reused from the results or newly merged, and MergeDetails passes each new merge
 * to the first registered special-type merger that accepts it. The special-type mergers shown call
 * back into MergeLists and MergeModelIfSameIdentifier for the models a model depends on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using CYVIVEX.SmartModelling.Common.Interfaces;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Merger.SpecialType;
using CYVIVEX.SmartModelling.Common.SmartModels;
using Delta = CYVIVEX.SmartModelling.Common.SmartModels.Delta;

namespace CYVIVEX.SmartModelling.Common.Merger
{
#region Class: SmartModelMerger
	public class SmartModelMerger : ISmartModelMerger
	{
		/// <summary>
		/// Registration order matters: GetSpecialTypeMerger returns the first merger whose
		/// IsRelevant accepts a model, so a merger listed earlier wins over any later one that
		/// would also accept it.
		/// </summary>
		private List<ISpecialTypeMerger> detailMergers = new List<ISpecialTypeMerger>();

		public SmartModelMerger ()
		{
			detailMergers.Add (new ApplicationMerger ());
			detailMergers.Add (new ContextMerger ());
            detailMergers.Add (new ScopedInstanceMerger ());
            detailMergers.Add (new ScopedQueryMerger ());
            detailMergers.Add (new ScopedQueryItemMerger ());
			detailMergers.Add (new ScopedConnectionMerger ());
			detailMergers.Add (new ScopedMetaClassMerger ());
			detailMergers.Add (new ScopedMetaPropertyMerger ());
			detailMergers.Add (new QueryMerger ());
            detailMergers.Add (new QueryItemMerger ());
            detailMergers.Add (new RelationInstanceMerger ());
			detailMergers.Add (new InstanceMerger ());
			detailMergers.Add (new PropertyMerger ());
            detailMergers.Add (new MetaProxyPropertyMerger ());
            detailMergers.Add (new MetaProxyMerger ());
			detailMergers.Add (new RelationMerger ());
			detailMergers.Add (new MetaClassMerger ());
			detailMergers.Add (new ClassificationMerger ());
			detailMergers.Add (new MetaClass2MetaPropertyMerger ());
			detailMergers.Add (new MetaPropertyMerger ());
			detailMergers.Add (new SelectiveListMerger ());
			detailMergers.Add (new SelectiveItemMerger ());
			detailMergers.Add (new UnitMerger ());
			detailMergers.Add (new UnitItemMerger ());
			detailMergers.Add (new WorkflowMerger ());
		}

        /// <summary>
        /// Returns null when no registered merger accepts the model; MergeDetails turns that null
        /// into an ArgumentException.
        /// </summary>
        protected ISpecialTypeMerger GetSpecialTypeMerger (ISMObject model)
		{
			ISpecialTypeMerger specialTypeMerger = null;
			foreach (var special in detailMergers) {
				if (special.IsRelevant (model)) {
					specialTypeMerger = special;
					break;
				} 
			}
			return specialTypeMerger;
		}

		public Situation Merge (Situation major, Situation minor,
			bool removeDeleted = false,
			bool removeMinorOnlyModels = false,
			bool removeMajorOnlyModels = false,
            MergeMode detailsMergeMode = MergeMode.MERGE_PREFERRING_MAJOR,
            SMCollection<SMObject> toRemove = null,
            bool isShallowClone = false,
            CancellationToken? cancelToken = null,
            Predicate<SMObject> filterPredicate = null)
		{
			Situation result = null;

            SMCollection<SMObject> majorModels = major.AllModels;
            SMCollection<SMObject> minorModels = minor.AllModels;
            // Without an explicit removal list, the major side's deleted models become the removal
            // set; an empty Deleted collection leaves toRemove null.
            if (toRemove == null && major.Deleted.Count > 0) {
                toRemove = major.Deleted;
            }

            MergeArguments mergeArgs = new MergeArguments(majorModels, minorModels, removeDeleted,
                removeMinorOnlyModels, removeMajorOnlyModels, detailsMergeMode, toRemove, isShallowClone, cancelToken,
                filterPredicate);

            // Top-level lists are merged with forceAddMinor true and forceAddMajor equal to
            // isShallowClone. As a result, removeMinorOnlyModels never drops a minor-only
            // top-level model here, and major-only top-level models survive removeMajorOnlyModels
            // during a shallow clone. The returned list is not used; the situation below is built
            // from mergeArgs.
            MergeLists(majorModels, minorModels, mergeArgs, true, isShallowClone);

            result = new Situation();
            InsertModels(result, mergeArgs);

			return result;
		}

        /// <summary>
        /// Copies the shared result collections into the situation: models matching FilterPredicate
        /// are removed from the result, and the models gathered as removed become its Deleted set.
        /// </summary>
        protected void InsertModels(Situation resultingSituation, MergeArguments mergeArgs) {
            resultingSituation.AllModels = mergeArgs.ResultingModels;
            resultingSituation.AllModels.RemoveAll(mergeArgs.FilterPredicate);
            resultingSituation.Deleted = mergeArgs.RemovedModels;
        }

		/// <summary>
		/// Takes a pair in which either side may be null. Returns a newly merged model, an
		/// equivalent model already in ResultingModels, or default when the model is to be dropped.
		/// </summary>
		protected T MergeModel<T>(T majorModel, T minorModel, MergeArguments mergeArgs, bool forceAddMinor, bool forceAddMajor)
			where T: ISMObject
		{
			if (majorModel == null && minorModel == null) {
				throw new ArgumentNullException ("One of the models to merge mustn't be null!");
            }

            // A missing side is looked up in that side's full model set, so nested models that
            // were not passed in directly still merge with their counterpart. The lookup is
            // skipped when the model would be dropped as one-sided anyway.
            if (majorModel == null && (forceAddMinor || !mergeArgs.RemoveMinorOnlyModels)) {
                majorModel = (T)(object)FindEquivalent((SMObject)(object)minorModel, mergeArgs.AllMajorModels);
            }
            if (minorModel == null && (forceAddMajor || !mergeArgs.RemoveMajorOnlyModels)) {
                minorModel = (T)(object)FindEquivalent((SMObject)(object)majorModel, mergeArgs.AllMinorModels);
            }
            T resultingModel = default(T);

            // A one-sided model is dropped only when its removal option is on and it is not forced
            // in. For example, RemoveMajorOnlyModels true, forceAddMajor false and no minor
            // counterpart found yields default.
            bool removeThisModel = mergeArgs.RemoveMajorOnlyModels && minorModel == null && !forceAddMajor;
            removeThisModel |= mergeArgs.RemoveMinorOnlyModels && majorModel == null && !forceAddMinor;

            if(!removeThisModel) {
                T modelForMerge = majorModel != null ? majorModel : minorModel;
                if(modelForMerge != null) {
                    // An equivalent already in the results is returned as it is, so a model
                    // reached through several parents is merged only once and then shared. An
                    // equivalent found among the removed models makes the result default, so
                    // removed models are not brought back.
                    resultingModel = (T)(object)FindEquivalent((SMObject)(object)modelForMerge, mergeArgs.ResultingModels);
                    if(resultingModel == null) {
                        resultingModel = (T)(object)FindEquivalent((SMObject)(object)modelForMerge, mergeArgs.RemovedModels);
                        if(resultingModel == null) // Only proceed if no Model equal to one of existing and Deleted Models is found.
			            {
			                resultingModel = MergeDetails(majorModel, minorModel, mergeArgs);
			            }
                        else {
                            resultingModel = default(T);
                        }
                    }
                }
            }

			return resultingModel;
		}

        /// <summary>
        /// Merges two lists type by type in the order of CommonAccess.SmartModelOrderDesc, matching
        /// only exact runtime types, so a model whose type is not in that list is left out of the
        /// result. Null lists count as empty, and each result is added at most once.
        /// </summary>
        public SMCollection<T> MergeLists<T>(SMCollection<T> majorModels, SMCollection<T> minorModels,
            MergeArguments mergeArgs, bool forceAddMinor, bool forceAddMajor)
            where T: ISMObject
        {
            // Cancellation is checked before and after each step, so a cancelled token throws
            // OperationCanceledException and leaves the merge incomplete.
            mergeArgs.CancellationToken?.ThrowIfCancellationRequested ();

            SMCollection<T> resultingModels = new SMCollection<T>();
            T resultingModel = default(T);

            if (majorModels == null) {
                majorModels = new SMCollection<T> ();
            }
            if (minorModels == null) {
                minorModels = new SMCollection<T> ();
            }
            if (majorModels == null || minorModels == null) {
                throw new ArgumentNullException ("Lists to merge mustn't be null.");
            }

            List<Type> preferredOrder = CommonAccess.SmartModelOrderDesc;
            foreach (Type type in preferredOrder)
            {
                mergeArgs.CancellationToken?.ThrowIfCancellationRequested ();

                // These pending lists hold this type's models from each side; matched pairs are
                // struck from both lists so each model is merged at most once here.
                List<ISMObject> leftTypedModels = majorModels.FindAll<ISMObject> (m => m.GetType().Equals(type));
                List<ISMObject> rightTypedModels = minorModels.FindAll<ISMObject> (m => m.GetType().Equals(type));

                // First pass: each major model is merged with its minor equivalent, if any. For
                // example, major [A, B] and minor [A', C], where A' is softly equal to A, give
                // merges (A, A') and (B, null), and the second pass then sees only C.
                while (leftTypedModels.Count () > 0) {
                    mergeArgs.CancellationToken?.ThrowIfCancellationRequested ();

                    T rightVariant = default(T);
                    T leftVariant = (T)leftTypedModels.First ();
                    // The equivalent is searched for in the whole minor list, not only among this
                    // type's models, which is why its removal below checks Contains first.
                    rightVariant = FindEquivalent (leftVariant, minorModels);

                    mergeArgs.CancellationToken?.ThrowIfCancellationRequested ();

                    resultingModel = MergeModel(leftVariant, rightVariant, mergeArgs, forceAddMinor, forceAddMajor);

                    mergeArgs.CancellationToken?.ThrowIfCancellationRequested ();

                    if(resultingModel != null && !resultingModels.Contains(resultingModel)) {
                        resultingModels.Add(resultingModel);
                    }
                        
                    if (leftTypedModels.Contains (leftVariant)) {
                        leftTypedModels.Remove (leftVariant);
                    }
                    if (rightVariant != null && rightTypedModels.Contains (rightVariant)) {
                        rightTypedModels.Remove (rightVariant);
                    }
                }
                // Second pass: minor models left without a major partner by the first pass, each
                // with its major equivalent looked up again in the full major list.
                while (rightTypedModels.Count () > 0) {
                    mergeArgs.CancellationToken?.ThrowIfCancellationRequested ();

                    T leftVariant = default(T);
                    T rightVariant = (T)rightTypedModels.First();
                    leftVariant = FindEquivalent (rightVariant, majorModels);

                    mergeArgs.CancellationToken?.ThrowIfCancellationRequested ();

                    resultingModel = MergeModel(leftVariant, rightVariant, mergeArgs, forceAddMinor, forceAddMajor);

                    mergeArgs.CancellationToken?.ThrowIfCancellationRequested ();

                    if(resultingModel != null && !resultingModels.Contains(resultingModel)) {
                        resultingModels.Add(resultingModel);
                    }
                        
                    if (rightTypedModels.Contains (rightVariant)) {
                        rightTypedModels.Remove (rightVariant);
                    }
                    if (leftVariant != null && leftTypedModels.Contains (leftVariant)) {
                        leftTypedModels.Remove (leftVariant);
                    }
                }
            }

            return resultingModels;
        }

		/// <summary>
		/// The merger is chosen by the major model when there is one, else by the minor. Both null
		/// yields default, and a model that no registered merger accepts throws ArgumentException.
		/// </summary>
		protected T MergeDetails <T>(T majorModel, T minorModel, MergeArguments mergeArgs)
			where T: ISMObject
		{
			T mergeResult = default(T);
			if(majorModel != null || minorModel != null) 
			{
				var merger = GetSpecialTypeMerger(majorModel != null? majorModel : minorModel);
				if(merger != null) 
				{
                    mergeResult = merger.MergeDetails(this, majorModel, minorModel, mergeArgs);
				} 
				else 
				{
					throw new ArgumentException("No merger found.");
				}
			}

			return mergeResult;
		}

        #region ISmartModelMerger implementation
        /// <summary>
        /// Uses soft equivalence, the same relation that HaveSameIdentifier checks. The hit is cast
        /// to T, so others may be typed more broadly than a.
        /// </summary>
        public T FindEquivalent<T, TT>(T a, SMCollection<TT> others)
            where T: TT
            where TT: ISMObject
        {
            return (T)others.FindSoftEquivalent(a);
        }

        /// <summary>
        /// Throws ArgumentNullException when either model is null, rather than treating null as
        /// unequal.
        /// </summary>
        public bool HaveSameIdentifier(SMObject a, SMObject b)
        {
            if (a == null || b == null) {
                throw new ArgumentNullException ();
            }

            return a.SoftEquals (b);
        }
        /// <summary>
        /// Merges a dependency pair as a pair only when both sides are the same model; otherwise
        /// DetailsMergeMode picks one side. With differing models, MERGE_PREFERRING_MAJOR and
        /// MAJOR_ONLY keep the major model, the two minor modes keep the minor one, and any other
        /// mode yields null.
        /// </summary>
        public SMObject MergeModelIfSameIdentifier(SMObject majorModel, SMObject minorModel, 
                                                   MergeArguments mergeArgs, bool forceAddMinor, bool forceAddMajor)
        {
            if (majorModel == null && minorModel == null) {
                return null;
            } else if (majorModel != null && minorModel != null) {
                if (HaveSameIdentifier (majorModel, minorModel)) {
                    return MergeModel (majorModel, minorModel, mergeArgs, forceAddMinor, forceAddMajor);
                } else {
                    if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MAJOR || mergeArgs.DetailsMergeMode == MergeMode.MAJOR_ONLY) {
                        return MergeModel (majorModel, null, mergeArgs, forceAddMinor, forceAddMajor);
                    } else if (mergeArgs.DetailsMergeMode == MergeMode.MINOR_ONLY || mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MINOR) {
                        return MergeModel (null, minorModel, mergeArgs, forceAddMinor, forceAddMajor);
                    } else {
                        return null;
                    }
                }
            } else {
                // With one side missing, a major-only model is dropped only under MINOR_ONLY and a
                // minor-only model only under MAJOR_ONLY, in each case unless the matching force
                // flag is set. MergeModel still looks up the missing counterpart.
                if (majorModel != null) {
                    if (forceAddMajor || mergeArgs.DetailsMergeMode != MergeMode.MINOR_ONLY) {
                        return MergeModel (majorModel, null, mergeArgs, forceAddMinor, forceAddMajor); 
                    } else {
                        return null;
                    }
                } else {
                    if (forceAddMinor || mergeArgs.DetailsMergeMode != MergeMode.MAJOR_ONLY) {
                        return MergeModel (null, minorModel, mergeArgs, forceAddMinor, forceAddMajor);
                    } else {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Typed wrapper; the result is cast back to T, so it must be a T or null.
        /// </summary>
        public T MergeModelIfSameIdentifier<T>(T majorModel, T minorModel,
                                               MergeArguments mergeArgs, bool forceAddMinor, bool forceAddMajor)
            where T : SMObject
        {
            return (T)MergeModelIfSameIdentifier((SMObject)majorModel, (SMObject)minorModel, mergeArgs, forceAddMinor, forceAddMajor);
        }

        /// <summary>
        /// Wraps one model in a collection and merges it into target as the major side.
        /// </summary>
        public void MergeChange(SMObject changedModel, Situation target,
            bool removeDeleted = false, bool removeMinorOnlyModels = false, bool removeMajorOnlyModels = false,
            bool isShallowClone = false,
            MergeMode detailsMergeMode = MergeMode.MAJOR_ONLY,
            CancellationToken? cancelToken = null,
            Predicate<SMObject> filterPredicate = null) {
            SMCollection<SMObject> changedModels = new SMCollection<SMObject> ();
            changedModels.Add (changedModel);
            MergeChanges(changedModels, target,
                removeDeleted, removeMinorOnlyModels, removeMajorOnlyModels, isShallowClone,
                detailsMergeMode, cancelToken, filterPredicate);
        }

		/// <summary>
		/// The changed models become the major side and target the minor side; target receives the
		/// result in place.
		/// </summary>
		public void MergeChanges(SMCollection<SMObject> changedModels, Situation target,
			bool removeDeleted = false, bool removeMinorOnlyModels = false, bool removeMajorOnlyModels = false,
            bool isShallowClone = false,
            MergeMode detailsMergeMode = MergeMode.MAJOR_ONLY,
            CancellationToken? cancelToken = null,
            Predicate<SMObject> filterPredicate = null)
        {
            Situation changes = new Situation ();
            changes.AllModels = changedModels;

            SMCollection<SMObject> deleted = null;
            SMCollection<SMObject> shallowDeleted = null;
            if (changedModels is SmartModelChangeLog)
            {
                SmartModelChangeLog changeLog = (SmartModelChangeLog)changedModels;

                // For a change log, models logged with Delta.Removed become the removal set passed
                // to the merge, and models logged with Delta.ShallowRemoved are taken out of
                // target afterwards. Contains is checked first so GetChanges is only asked about
                // logged models.
                deleted = changeLog.FindAll (m => changeLog.Contains (m) && changeLog.GetChanges (m).SpecificChanges.Contains (Delta.Removed.Instance));
                shallowDeleted = changeLog.FindAll (m => changeLog.Contains (m) && changeLog.GetChanges (m).SpecificChanges.Contains (Delta.ShallowRemoved.Instance));
            }

            MergeChanges (changes, target,
                removeDeleted, removeMinorOnlyModels, removeMajorOnlyModels,
                deleted, isShallowClone, detailsMergeMode, cancelToken, filterPredicate);

            // Remove the changes done when cloning with isShallowClone == true and detailsMergeMode being MAJOR_ONLY
            if (shallowDeleted != null) {
                // This must run after the merge, because the merge replaces target.AllModels with
                // a new collection; removing earlier would only touch the old collection.
                foreach (SMObject sRemoved in shallowDeleted) {
                    target.AllModels.Remove (sRemoved);
                }
            }
		}

        /// <summary>
        /// Target's AllModels and Deleted are replaced by the merge result's collections, so
        /// references to the old collections no longer reflect target.
        /// </summary>
        public void MergeChanges(Situation changes, Situation target,
            bool removeDeleted = false, bool removeMinorOnlyModels = false, bool removeMajorOnlyModels = false,
            SMCollection<SMObject> toRemove = null, bool isShallowClone = false,
            MergeMode detailsMergeMode = MergeMode.MAJOR_ONLY,
            CancellationToken? cancelToken = null,
            Predicate<SMObject> filterPredicate = null) {

            Situation result = Merge(changes, target,
                removeDeleted, removeMinorOnlyModels, removeMajorOnlyModels, detailsMergeMode, toRemove, isShallowClone, cancelToken, filterPredicate);

            target.AllModels = result.AllModels;
            target.Deleted = result.Deleted;
        }

        /// <summary>
        /// Clones the model by merging it, as the only major model, into an empty situation through
        /// CommonAccess.SmartModelMerger, with MAJOR_ONLY details and removeMinorOnlyModels set.
        /// The copy is then picked out by UBIKID, and null is returned when no model with that id
        /// comes out.
        /// </summary>
        public SMObject Clone(SMObject model, bool removeDeleted = false, bool isShallowClone = false)
        {
            Situation tempSituation = new Situation ();
            CommonAccess.SmartModelMerger.MergeChange (model, tempSituation,
                removeDeleted: removeDeleted, removeMinorOnlyModels: true, removeMajorOnlyModels: isShallowClone,
                isShallowClone: isShallowClone, detailsMergeMode: MergeMode.MAJOR_ONLY);
            SMObject clone = tempSituation.AllModels.Find (x => x.UBIKID == model.UBIKID);

            if (clone != null) {
                // Tags gets its own dictionary with the same entries, so adding or removing tags
                // on the clone does not touch the original.
                clone.Tags = new Dictionary<object, object> (model.Tags);
            }

            return clone;
        }
        #endregion
    }
	#endregion
}
