/*
 * Provides the shared merge algorithm for one smart-model type T, with subclasses supplying
 * CreateResultingModel and MergeDependencies. MergeDetails fills in a missing side by searching
 * the opposite model set and swaps each side for a more specified soft equivalent. It then chooses
 * the model to base the result on and copies the common descriptor fields according to
 * DetailsMergeMode. Finally it either records the result as removed or adds it to ResultingModels
 * before merging its dependencies, checking the cancellation token between these phases.
 */
using System;
using System.Collections.Generic;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Models.ACM;
using CYVIVEX.SmartModelling.Common.Models.Enum;

namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
	public abstract class SpecialTypeMerger<T> : ISpecialTypeMerger where T : SMObject
	{
		/// <summary>
		/// Builds a fresh T from modelForMerge, which is null when no model was given or found.
		/// </summary>
		protected abstract T CreateResultingModel(T referenceModel);

		/// <summary>
		/// Runs only for results that survive removal, after ResultingModels already holds the
		/// result.
		/// </summary>
		protected abstract void MergeDependencies(T resultingModel, SmartModelMerger merger, T majorModel, T minorModel, MergeArguments mergeArgs, bool forceAddMajor, bool forceAddMinor);

		/// <summary>
		/// True only for non-null instances of T.
		/// </summary>
		public virtual bool IsRelevant(ISMObject smartModel)
		{
			return smartModel != null && smartModel is T;
		}

		/// <summary>
		/// Bridge for callers typed as ISMObject: values are cast through object to T, so a
		/// non-null argument of another type throws InvalidCastException, while null passes
		/// through.
		/// </summary>
		public T1 MergeDetails<T1>(SmartModelMerger merger, T1 majorModel, T1 minorModel, MergeArguments mergeArgs) where T1 : ISMObject
		{
			return (T1)((object)MergeDetails(merger, (T)((object)majorModel), (T)((object)minorModel), mergeArgs));
		}

		public T MergeDetails(SmartModelMerger merger, T majorModel, T minorModel, MergeArguments mergeArgs)
		{
			mergeArgs.CancellationToken?.ThrowIfCancellationRequested();
			T resultingModel = null;
			T modelForMerge = null;
			bool majorHasEquivalent = true;
			bool minorHasEquivalent = true;
			// When only one side is given, the other is looked up among all models of the opposite
			// side. The flag for the looked-up side becomes false, which later skips its
			// soft-equivalent upgrade.
			if (majorModel == null && minorModel != null)
			{
				majorHasEquivalent = false;
				majorModel = merger.FindEquivalent<T, SMObject>(minorModel, mergeArgs.AllMajorModels);
			}
			else if (minorModel == null && majorModel != null)
			{
				minorHasEquivalent = false;
				minorModel = merger.FindEquivalent<T, SMObject>(majorModel, mergeArgs.AllMinorModels);
			}
			if (majorModel != null)
			{
				mergeArgs.CancellationToken?.ThrowIfCancellationRequested();
				bool useMajor = true;
				if (majorHasEquivalent)
				{
					// A different, more specified soft equivalent among all major models replaces
					// the given one.
					T majorCounterpart = (T)mergeArgs.AllMajorModels.FindSoftEquivalent(majorModel);
					if (majorCounterpart != null && majorCounterpart != majorModel && majorCounterpart.GradeOfSpecification > majorModel.GradeOfSpecification)
					{
						majorModel = majorCounterpart;
					}
				}
				// A major whose direct dependencies are not specified loses to a more specified
				// minor. majorModel becomes null, so the detail copy below takes the minor branch
				// and forceAddMinorChild becomes true.
				if (minorModel != null && !majorModel.AreDirectDependenciesSpecified && minorModel.GradeOfSpecification > majorModel.GradeOfSpecification)
				{
					useMajor = false;
				}
				if (useMajor)
				{
					modelForMerge = majorModel;
				}
				else
				{
					majorModel = null;
				}
			}
			if (minorModel != null)
			{
				mergeArgs.CancellationToken?.ThrowIfCancellationRequested();
				if (minorHasEquivalent)
				{
					T minorCounterpart = (T)mergeArgs.AllMinorModels.FindSoftEquivalent(minorModel);
					if (minorCounterpart != null && minorCounterpart != minorModel && minorCounterpart.GradeOfSpecification > minorModel.GradeOfSpecification)
					{
						minorModel = minorCounterpart;
					}
				}
				// modelForMerge prefers the kept major and falls back to the minor. It is both the
				// reference for CreateResultingModel and the key for the ToRemoveExtra check.
				if (modelForMerge == null)
				{
					modelForMerge = minorModel;
				}
			}
			// Reuses the minor instance itself as the result, so the copy below either changes it
			// in place or, in the minor branch, leaves it untouched.
			if (minorModel != null && mergeArgs.UseMinorModelsIfPossible)
			{
				resultingModel = minorModel;
			}
			if (resultingModel == null)
			{
				// At least one model must be given or found, because otherwise modelForMerge is
				// null and the subclass factories read from it.
				resultingModel = CreateResultingModel(modelForMerge);
			}
			mergeArgs.CancellationToken?.ThrowIfCancellationRequested();
			// A major wins in MAJOR_ONLY mode or when no minor remains, and a minor wins in
			// MINOR_ONLY mode or when no major remains. The merge modes combine fields only when
			// both are present or both are null. Copying is skipped when the result is the winning
			// instance itself.
			if (majorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MAJOR_ONLY || minorModel == null))
			{
				if (resultingModel != majorModel)
				{
					resultingModel.Name = majorModel.Name;
					resultingModel.UBIKID = majorModel.UBIKID;
					resultingModel.PreviousUBIKID = majorModel.PreviousUBIKID;
					resultingModel.IsSystemObject = majorModel.IsSystemObject;
					resultingModel.Icon = majorModel.Icon;
					resultingModel.Description = majorModel.Description;
					resultingModel.Namespace = majorModel.Namespace;
					resultingModel.Deleted = majorModel.Deleted;
					// A shallow clone always ends up DESCRIPTOR_SPECIFIED, whatever the source
					// grade.
					resultingModel.GradeOfSpecification = (mergeArgs.IsShallowClone ? GradeOfSpecification.DESCRIPTOR_SPECIFIED : majorModel.GradeOfSpecification);
					Dictionary<string, string> descriptionsByLanguage = new Dictionary<string, string>();
					foreach (string culture in majorModel.DescriptionsByLanguage.Keys)
					{
						descriptionsByLanguage.Add(culture, majorModel.DescriptionsByLanguage[culture]);
					}
					resultingModel.DescriptionsByLanguage = descriptionsByLanguage;
				}
			}
			else if (minorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MINOR_ONLY || majorModel == null))
			{
				if (resultingModel != minorModel)
				{
					resultingModel.Name = minorModel.Name;
					resultingModel.UBIKID = minorModel.UBIKID;
					resultingModel.PreviousUBIKID = minorModel.PreviousUBIKID;
					resultingModel.IsSystemObject = minorModel.IsSystemObject;
					resultingModel.Icon = minorModel.Icon;
					resultingModel.Description = minorModel.Description;
					resultingModel.Namespace = minorModel.Namespace;
					resultingModel.Deleted = minorModel.Deleted;
					resultingModel.GradeOfSpecification = (mergeArgs.IsShallowClone ? GradeOfSpecification.DESCRIPTOR_SPECIFIED : minorModel.GradeOfSpecification);
					Dictionary<string, string> descriptionsByLanguage = new Dictionary<string, string>();
					foreach (string culture in minorModel.DescriptionsByLanguage.Keys)
					{
						descriptionsByLanguage.Add(culture, minorModel.DescriptionsByLanguage[culture]);
					}
					resultingModel.DescriptionsByLanguage = descriptionsByLanguage;
				}
			}
			else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MAJOR)
			{
				resultingModel.Name = (majorModel?.Name ?? minorModel?.Name);
				// Guid.Empty counts as unset: the ID falls back to the minor's, and a new Guid is
				// made if neither model has one.
				if (majorModel != null && majorModel.UBIKID != Guid.Empty)
				{
					resultingModel.UBIKID = majorModel.UBIKID;
				}
				else if (minorModel != null && minorModel.UBIKID != Guid.Empty)
				{
					resultingModel.UBIKID = minorModel.UBIKID;
				}
				else
				{
					resultingModel.UBIKID = Guid.NewGuid();
				}
				resultingModel.PreviousUBIKID = (majorModel?.PreviousUBIKID ?? minorModel?.PreviousUBIKID);
				resultingModel.IsSystemObject = (majorModel?.IsSystemObject ?? minorModel?.IsSystemObject ?? false);
				resultingModel.Icon = (majorModel?.Icon ?? minorModel?.Icon);
				resultingModel.Description = (majorModel?.Description ?? minorModel?.Description);
				resultingModel.Namespace = (majorModel?.Namespace ?? minorModel?.Namespace);
				resultingModel.Deleted = (majorModel?.Deleted ?? minorModel?.Deleted ?? false);
				resultingModel.GradeOfSpecification = ((!mergeArgs.IsShallowClone) ? (majorModel?.GradeOfSpecification ?? minorModel?.GradeOfSpecification ?? GradeOfSpecification.DESCRIPTOR_SPECIFIED) : GradeOfSpecification.DESCRIPTOR_SPECIFIED);
				Dictionary<string, string> descriptionsByLanguage = new Dictionary<string, string>();
				if (majorModel != null)
				{
					foreach (string culture in majorModel.DescriptionsByLanguage.Keys)
					{
						descriptionsByLanguage.Add(culture, majorModel.DescriptionsByLanguage[culture]);
					}
				}
				// The minor only fills gaps, adding cultures the major lacks and replacing major
				// text that is null or whitespace. For example, major {en: "", de: "Tor"} and
				// minor {en: "Gate", fr: "Porte"} give {en: "Gate", de: "Tor", fr: "Porte"}.
				if (minorModel != null)
				{
					foreach (string culture in minorModel.DescriptionsByLanguage.Keys)
					{
						string minorDescription = minorModel.DescriptionsByLanguage[culture];
						if (!descriptionsByLanguage.ContainsKey(culture))
						{
							descriptionsByLanguage.Add(culture, minorDescription);
						}
						else if (!string.IsNullOrWhiteSpace(minorDescription) && string.IsNullOrWhiteSpace(descriptionsByLanguage[culture]))
						{
							descriptionsByLanguage[culture] = minorDescription;
						}
					}
				}
				resultingModel.DescriptionsByLanguage = descriptionsByLanguage;
			}
			else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MINOR)
			{
				// Mirrors the branch above with minor and major swapped, including the major
				// filling gaps in the descriptions.
				resultingModel.Name = (minorModel?.Name ?? majorModel?.Name);
				if (minorModel != null && minorModel.UBIKID != Guid.Empty)
				{
					resultingModel.UBIKID = minorModel.UBIKID;
				}
				else if (majorModel != null && majorModel.UBIKID != Guid.Empty)
				{
					resultingModel.UBIKID = majorModel.UBIKID;
				}
				else
				{
					resultingModel.UBIKID = Guid.NewGuid();
				}
				resultingModel.PreviousUBIKID = (minorModel?.PreviousUBIKID ?? majorModel?.PreviousUBIKID);
				resultingModel.IsSystemObject = (minorModel?.IsSystemObject ?? majorModel?.IsSystemObject ?? false);
				resultingModel.Icon = (minorModel?.Icon ?? majorModel?.Icon);
				resultingModel.Description = (minorModel?.Description ?? majorModel?.Description);
				resultingModel.Namespace = (minorModel?.Namespace ?? majorModel?.Namespace);
				resultingModel.Deleted = (minorModel?.Deleted ?? majorModel?.Deleted ?? false);
				resultingModel.GradeOfSpecification = ((!mergeArgs.IsShallowClone) ? (minorModel?.GradeOfSpecification ?? majorModel?.GradeOfSpecification ?? GradeOfSpecification.DESCRIPTOR_SPECIFIED) : GradeOfSpecification.DESCRIPTOR_SPECIFIED);
				Dictionary<string, string> descriptionsByLanguage = new Dictionary<string, string>();
				if (minorModel != null)
				{
					foreach (string culture in minorModel.DescriptionsByLanguage.Keys)
					{
						descriptionsByLanguage.Add(culture, minorModel.DescriptionsByLanguage[culture]);
					}
				}
				if (majorModel != null)
				{
					foreach (string culture in majorModel.DescriptionsByLanguage.Keys)
					{
						string majorDescription = majorModel.DescriptionsByLanguage[culture];
						if (!descriptionsByLanguage.ContainsKey(culture))
						{
							descriptionsByLanguage.Add(culture, majorDescription);
						}
						else if (!string.IsNullOrWhiteSpace(majorDescription) && string.IsNullOrWhiteSpace(descriptionsByLanguage[culture]))
						{
							descriptionsByLanguage[culture] = majorDescription;
						}
					}
				}
				resultingModel.DescriptionsByLanguage = descriptionsByLanguage;
			}
			mergeArgs.CancellationToken?.ThrowIfCancellationRequested();
			// A result is dropped when RemoveDeleted is set and the result is marked deleted, or
			// when modelForMerge has a soft equivalent in ToRemoveExtra. It then goes to
			// RemovedModels, null is returned and no dependencies are merged.
			if ((mergeArgs.RemoveDeleted && resultingModel.Deleted) || mergeArgs.ToRemoveExtra.FindSoftEquivalent(modelForMerge) != null)
			{
				mergeArgs.RemovedModels.Add(resultingModel);
				resultingModel = null;
			}
			if (resultingModel != null)
			{
				mergeArgs.ResultingModels.Add(resultingModel);
				// Major children are forced in except for shallow clones. Minor children are
				// forced in when no major remains or the minor is more specified.
				bool forceAddMajorChild = !mergeArgs.IsShallowClone;
				bool forceAddMinorChild = minorModel != null && (majorModel == null || minorModel.GradeOfSpecification > majorModel.GradeOfSpecification);
				MergeDependencies(resultingModel, merger, majorModel, minorModel, mergeArgs, forceAddMajorChild, forceAddMinorChild);
			}
			return resultingModel;
		}
	}
}
