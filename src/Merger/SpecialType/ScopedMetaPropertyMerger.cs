/*
 * Merges two versions of a scoped meta property. CreateResultingModel copies the reference model's
 * scope, order, status and priority into a new factory-made model. MergeDependencies then merges
 * the underlying property and scope through the shared SmartModelMerger and reselects OrderID,
 * ACMStatus and Priority by DetailsMergeMode. ScopedMetaClassMerger later overwrites OrderID and
 * MetaClassScope on the properties in its merged list.
 */
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Models.ACM;
using CYVIVEX.SmartModelling.Common.Models.Enum;

namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
	public class ScopedMetaPropertyMerger : SpecialTypeMerger<SMScopedMetaProperty>
	{
		protected override SMScopedMetaProperty CreateResultingModel(SMScopedMetaProperty referenceModel)
		{
			// Fields beyond the SMObject are copied by hand so that the result starts as a copy of
			// the reference; MergeDependencies may overwrite them.
			SMScopedMetaProperty result = CommonAccess.SmartModelFactory.CreateScopedMetaPropertySmartModel(referenceModel.SMObject, null);
			result.MetaClassScope = referenceModel.MetaClassScope;
			result.OrderID = referenceModel.OrderID;
			result.ACMStatus = referenceModel.ACMStatus;
			result.Priority = referenceModel.Priority;
			return result;
		}

		protected override void MergeDependencies(SMScopedMetaProperty resultingModel, SmartModelMerger merger, SMScopedMetaProperty majorModel, SMScopedMetaProperty minorModel, MergeArguments mergeArgs, bool forceAddMajor, bool forceAddMinor)
		{
			SMObject oMajorSMProperty = null;
			SMObject oMinorSMProperty = null;
			SMObject oMajorScope = null;
			SMObject oMinorScope = null;
			if (majorModel != null)
			{
				oMajorSMProperty = majorModel.SMObject;
				oMajorScope = majorModel.MetaClassScope;
			}
			if (minorModel != null)
			{
				oMinorSMProperty = minorModel.SMObject;
				oMinorScope = minorModel.MetaClassScope;
			}
			// This is skipped when neither side has a property, so the value set by
			// CreateResultingModel stays. The cast throws if the merge returns anything other than
			// an SMMetaProperty.
			if (oMajorSMProperty != null || oMinorSMProperty != null)
			{
				SMObject resultingSMProperty = merger.MergeModelIfSameIdentifier(oMajorSMProperty, oMinorSMProperty, mergeArgs, true, true);
				resultingModel.SMObject = (SMMetaProperty)resultingSMProperty;
			}
			// As with the property, a null pair of scopes leaves the scope copied from the
			// reference model.
			if (oMajorScope != null || oMinorScope != null)
			{
				SMObject resultingScope = merger.MergeModelIfSameIdentifier(oMajorScope, oMinorScope, mergeArgs, true, true);
				resultingModel.MetaClassScope = (SMScopedMetaClass)resultingScope;
			}
			// The precedence matches the base descriptor merge: a lone or MAJOR_ONLY major wins,
			// and a lone or MINOR_ONLY minor wins. In the merge modes, the fallbacks of -1 and a
			// "HIDDEN" status with -1 apply only when both models are null.
			if (majorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MAJOR_ONLY || minorModel == null))
			{
				resultingModel.OrderID = majorModel.OrderID;
				resultingModel.ACMStatus = majorModel.ACMStatus;
				resultingModel.Priority = majorModel.Priority;
			}
			else if (minorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MINOR_ONLY || majorModel == null))
			{
				resultingModel.OrderID = minorModel.OrderID;
				resultingModel.ACMStatus = minorModel.ACMStatus;
				resultingModel.Priority = minorModel.Priority;
			}
			else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MAJOR)
			{
				resultingModel.OrderID = majorModel?.OrderID ?? minorModel?.OrderID ?? (-1);
				resultingModel.ACMStatus = majorModel?.ACMStatus ?? minorModel?.ACMStatus ?? new SMACMStatus("HIDDEN", -1);
				resultingModel.Priority = majorModel?.Priority ?? minorModel?.Priority ?? (-1);
			}
			else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MINOR)
			{
				resultingModel.OrderID = minorModel?.OrderID ?? majorModel?.OrderID ?? (-1);
				resultingModel.ACMStatus = minorModel?.ACMStatus ?? majorModel?.ACMStatus ?? new SMACMStatus("HIDDEN", -1);
				resultingModel.Priority = minorModel?.Priority ?? majorModel?.Priority ?? (-1);
			}
		}
	}
}
