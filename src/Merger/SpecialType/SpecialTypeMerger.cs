using System;
using System.Collections.Generic;
using System.Threading;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Models.ACM;
using CYVIVEX.SmartModelling.Common.Models.Enum;

namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
	public abstract class SpecialTypeMerger<T> : ISpecialTypeMerger where T : SMObject
	{
		protected abstract T CreateResultingModel(T referenceModel);

		protected abstract void MergeDependencies(T resultingModel, SmartModelMerger merger, T majorModel, T minorModel, MergeArguments mergeArgs, bool forceAddMajor, bool forceAddMinor);

		public virtual bool IsRelevant(ISMObject smartModel)
		{
			return smartModel != null && smartModel is T;
		}

		public T1 MergeDetails<T1>(SmartModelMerger merger, T1 majorModel, T1 minorModel, MergeArguments mergeArgs) where T1 : ISMObject
		{
			return (T1)((object)MergeDetails(merger, (T)((object)majorModel), (T)((object)minorModel), mergeArgs));
		}

		public T MergeDetails(SmartModelMerger merger, T majorModel, T minorModel, MergeArguments mergeArgs)
		{
			CancellationToken? cancellationToken = mergeArgs.CancellationToken;
			if (cancellationToken.HasValue)
			{
				cancellationToken.GetValueOrDefault().ThrowIfCancellationRequested();
			}
			T resultingModel = null;
			T modelForMerge = null;
			bool majorHasEquivalent = true;
			bool minorHasEquivalent = true;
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
				cancellationToken = mergeArgs.CancellationToken;
				if (cancellationToken.HasValue)
				{
					cancellationToken.GetValueOrDefault().ThrowIfCancellationRequested();
				}
				bool useMajor = true;
				if (majorHasEquivalent)
				{
					T majorCounterpart = (T)mergeArgs.AllMajorModels.FindSoftEquivalent(majorModel);
					if (majorCounterpart != null && majorCounterpart != majorModel && majorCounterpart.GradeOfSpecification > majorModel.GradeOfSpecification)
					{
						majorModel = majorCounterpart;
					}
				}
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
				cancellationToken = mergeArgs.CancellationToken;
				if (cancellationToken.HasValue)
				{
					cancellationToken.GetValueOrDefault().ThrowIfCancellationRequested();
				}
				if (minorHasEquivalent)
				{
					T minorCounterpart = (T)mergeArgs.AllMinorModels.FindSoftEquivalent(minorModel);
					if (minorCounterpart != null && minorCounterpart != minorModel && minorCounterpart.GradeOfSpecification > minorModel.GradeOfSpecification)
					{
						minorModel = minorCounterpart;
					}
				}
				if (modelForMerge == null)
				{
					modelForMerge = minorModel;
				}
			}
			if (minorModel != null && mergeArgs.UseMinorModelsIfPossible)
			{
				resultingModel = minorModel;
			}
			if (resultingModel == null)
			{
				resultingModel = CreateResultingModel(modelForMerge);
			}
			cancellationToken = mergeArgs.CancellationToken;
			if (cancellationToken.HasValue)
			{
				cancellationToken.GetValueOrDefault().ThrowIfCancellationRequested();
			}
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
					Dictionary<string, string> descriptionsByLanguage2 = new Dictionary<string, string>();
					foreach (string culture2 in minorModel.DescriptionsByLanguage.Keys)
					{
						descriptionsByLanguage2.Add(culture2, minorModel.DescriptionsByLanguage[culture2]);
					}
					resultingModel.DescriptionsByLanguage = descriptionsByLanguage2;
				}
			}
			else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MAJOR)
			{
				resultingModel.Name = (majorModel?.Name ?? minorModel?.Name);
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
				resultingModel.GradeOfSpecification = ((!mergeArgs.IsShallowClone) ? (majorModel?.GradeOfSpecification ?? minorModel?.GradeOfSpecification ?? default(GradeOfSpecification)) : default(GradeOfSpecification));
				Dictionary<string, string> descriptionsByLanguage3 = new Dictionary<string, string>();
				if (majorModel != null)
				{
					foreach (string culture3 in majorModel.DescriptionsByLanguage.Keys)
					{
						descriptionsByLanguage3.Add(culture3, majorModel.DescriptionsByLanguage[culture3]);
					}
				}
				if (minorModel != null)
				{
					foreach (string culture4 in minorModel.DescriptionsByLanguage.Keys)
					{
						string minorDescription = minorModel.DescriptionsByLanguage[culture4];
						if (!descriptionsByLanguage3.ContainsKey(culture4))
						{
							descriptionsByLanguage3.Add(culture4, minorDescription);
						}
						else if (!string.IsNullOrWhiteSpace(minorDescription) && string.IsNullOrWhiteSpace(descriptionsByLanguage3[culture4]))
						{
							descriptionsByLanguage3[culture4] = minorDescription;
						}
					}
				}
				resultingModel.DescriptionsByLanguage = descriptionsByLanguage3;
			}
			else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MINOR)
			{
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
				resultingModel.GradeOfSpecification = ((!mergeArgs.IsShallowClone) ? (minorModel?.GradeOfSpecification ?? majorModel?.GradeOfSpecification ?? default(GradeOfSpecification)) : default(GradeOfSpecification));
				Dictionary<string, string> descriptionsByLanguage4 = new Dictionary<string, string>();
				if (minorModel != null)
				{
					foreach (string culture5 in minorModel.DescriptionsByLanguage.Keys)
					{
						descriptionsByLanguage4.Add(culture5, minorModel.DescriptionsByLanguage[culture5]);
					}
				}
				if (majorModel != null)
				{
					foreach (string culture6 in majorModel.DescriptionsByLanguage.Keys)
					{
						string majorDescription = majorModel.DescriptionsByLanguage[culture6];
						if (!descriptionsByLanguage4.ContainsKey(culture6))
						{
							descriptionsByLanguage4.Add(culture6, majorDescription);
						}
						else if (!string.IsNullOrWhiteSpace(majorDescription) && string.IsNullOrWhiteSpace(descriptionsByLanguage4[culture6]))
						{
							descriptionsByLanguage4[culture6] = majorDescription;
						}
					}
				}
				resultingModel.DescriptionsByLanguage = descriptionsByLanguage4;
			}
			cancellationToken = mergeArgs.CancellationToken;
			if (cancellationToken.HasValue)
			{
				cancellationToken.GetValueOrDefault().ThrowIfCancellationRequested();
			}
			if ((mergeArgs.RemoveDeleted && resultingModel.Deleted) || mergeArgs.ToRemoveExtra.FindSoftEquivalent(modelForMerge) != null)
			{
				mergeArgs.RemovedModels.Add(resultingModel);
				resultingModel = null;
			}
			if (resultingModel != null)
			{
				mergeArgs.ResultingModels.Add(resultingModel);
				bool forceAddMajorChild = !mergeArgs.IsShallowClone;
				bool forceAddMinorChild = minorModel != null && (majorModel == null || minorModel.GradeOfSpecification > majorModel.GradeOfSpecification);
				MergeDependencies(resultingModel, merger, majorModel, minorModel, mergeArgs, forceAddMajorChild, forceAddMinorChild);
			}
			return resultingModel;
		}
	}
}
