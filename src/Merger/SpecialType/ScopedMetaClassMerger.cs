/*
 * Merges two versions of a scoped meta class into one result. CreateResultingModel starts the
 * result from a reference model's SMObject and context. The base MergeDetails then calls
 * MergeDependencies, which picks DeleteConfig and CreationAllowed by DetailsMergeMode and merges
 * the context and underlying class through the shared SmartModelMerger. It also merges the
 * property and classification lists, then renumbers the merged properties and points each one back
 * at this result.
 */
using System;
using System.Collections.Generic;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Models.ACM;
using CYVIVEX.SmartModelling.Common.Models.Enum;

namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
	public class ScopedMetaClassMerger : SpecialTypeMerger<SMScopedMetaClass>
	{
		/// <summary>
		/// Only the SMObject and Context are carried over here; the base class and
		/// MergeDependencies fill in everything else.
		/// </summary>
		protected override SMScopedMetaClass CreateResultingModel(SMScopedMetaClass referenceModel)
		{
			SMScopedMetaClass result = CommonAccess.SmartModelFactory.CreateScopedMetaClassSmartModel(referenceModel.SMObject);
			result.Context = referenceModel.Context;
			return result;
		}

		protected override void MergeDependencies(SMScopedMetaClass resultingModel, SmartModelMerger merger, SMScopedMetaClass majorModel, SMScopedMetaClass minorModel, MergeArguments mergeArgs, bool forceAddMajor, bool forceAddMinor)
		{
			SMObject oMajorSMClass = null;
			SMObject oMinorSMClass = null;
			SMCollection<SMScopedMetaProperty> oMajorScopedProps = null;
			SMCollection<SMScopedMetaProperty> oMinorScopedProps = null;
			SMCollection<SMClassification> oMajorScopedClassifications = null;
			SMCollection<SMClassification> oMinorScopedClassifications = null;
			SMContext oMajorContext = null;
			SMContext oMinorContext = null;
			if (majorModel != null)
			{
				oMajorScopedProps = majorModel.ScopedProperties;
				oMajorScopedClassifications = majorModel.ScopedClassifications;
				oMajorSMClass = majorModel.SMObject;
				oMajorContext = majorModel.Context;
			}
			if (minorModel != null)
			{
				oMinorScopedProps = minorModel.ScopedProperties;
				oMinorScopedClassifications = minorModel.ScopedClassifications;
				oMinorSMClass = minorModel.SMObject;
				oMinorContext = minorModel.Context;
			}
			// The major wins outright in MAJOR_ONLY mode or when there is no minor, and the next
			// branch mirrors this for the minor. The MERGE_PREFERRING branches are therefore
			// reached only when both models exist or both are null, so their fallbacks (a null
			// config, false) matter only in the both-null case.
			if (majorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MAJOR_ONLY || minorModel == null))
			{
				resultingModel.DeleteConfig = majorModel.DeleteConfig;
				resultingModel.CreationAllowed = majorModel.CreationAllowed;
			}
			else if (minorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MINOR_ONLY || majorModel == null))
			{
				resultingModel.DeleteConfig = minorModel.DeleteConfig;
				resultingModel.CreationAllowed = minorModel.CreationAllowed;
			}
			else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MAJOR)
			{
				resultingModel.DeleteConfig = (majorModel?.DeleteConfig ?? minorModel?.DeleteConfig);
				resultingModel.CreationAllowed = (majorModel?.CreationAllowed ?? minorModel?.CreationAllowed ?? false);
			}
			else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MINOR)
			{
				resultingModel.DeleteConfig = (minorModel?.DeleteConfig ?? majorModel?.DeleteConfig);
				resultingModel.CreationAllowed = (minorModel?.CreationAllowed ?? majorModel?.CreationAllowed ?? false);
			}
			resultingModel.Context = merger.MergeModelIfSameIdentifier(oMajorContext, oMinorContext, mergeArgs, true, true);
			// A null merge result casts to null, but a non-null result that is not an SMMetaClass
			// throws InvalidCastException.
			resultingModel.SMObject = (SMMetaClass)merger.MergeModelIfSameIdentifier(oMajorSMClass, oMinorSMClass, mergeArgs, true, true);
			SMCollection<SMScopedMetaProperty> tmpScopedProperties = merger.MergeLists<SMScopedMetaProperty>(oMajorScopedProps, oMinorScopedProps, mergeArgs, forceAddMinor, forceAddMajor);
			// Sorting a copy assigns OrderID 0..n-1 in comparer order without reordering the
			// merged collection itself; for example, three properties get 0, 1 and 2. Each
			// property is also re-pointed at this result, replacing whatever scope its own merge
			// produced.
			List<SMScopedMetaProperty> lstSortScopedMetaProps = new List<SMScopedMetaProperty>(tmpScopedProperties);
			lstSortScopedMetaProps.Sort(new SMScopedMetaPropertyComparer());
			int i = 0;
			foreach (SMScopedMetaProperty prop in lstSortScopedMetaProps)
			{
				prop.OrderID = i;
				prop.MetaClassScope = resultingModel;
				i++;
			}
			// Clearing the copy only drops its references, so tmpScopedProperties keeps every
			// property.
			lstSortScopedMetaProps.Clear();
			resultingModel.ScopedProperties = tmpScopedProperties;
			SMCollection<SMClassification> tmpScopedClassifications = merger.MergeLists<SMClassification>(oMajorScopedClassifications, oMinorScopedClassifications, mergeArgs, forceAddMinor, forceAddMajor);
			resultingModel.ScopedClassifications = tmpScopedClassifications;
		}
	}
}
