/*
 * Merges link models that join a metaclass to a metaproperty. CreateResultingModel copies the
 * reference model's id and both ends. MergeDependencies takes ChangeLogActive and OrderID from one
 * side according to DetailsMergeMode, then merges both ends through the SmartModelMerger.
 */
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
#region Class: MetaClass2MetaPropertyMerger

	public class MetaClass2MetaPropertyMerger : SpecialTypeMerger<SMMetaClass2MetaProperty>
	{
        #region implemented abstract members of SpecialTypeMerger
        protected override SMMetaClass2MetaProperty CreateResultingModel (SMMetaClass2MetaProperty referenceModel)
		{
            SMMetaClass2MetaProperty result = CommonAccess.SmartModelFactory.CreateMetaClass2MetaPropertySmartModel (
                referenceModel.UBIKID, referenceModel.MetaClass, referenceModel.MetaProperty);
            result.MetaClass = referenceModel.MetaClass;
            return result;
        }

		protected override void MergeDependencies (SMMetaClass2MetaProperty resultingModel, SmartModelMerger merger, 
                                                   SMMetaClass2MetaProperty majorModel, SMMetaClass2MetaProperty minorModel,
                                                   MergeArguments mergeArgs, bool forceAddMajor, bool forceAddMinor)
		{
            SMObject majorClassModel = null;
            SMObject majorProperty = null;
            SMObject minorClassModel = null;
            SMObject minorProperty = null;

            if (majorModel != null) {
                majorClassModel = majorModel.MetaClass;
                majorProperty = majorModel.MetaProperty;
            }
            if(minorModel != null) {
                minorClassModel = minorModel.MetaClass;
                minorProperty = minorModel.MetaProperty;
            }

            // Scalar fields come together from one side: the major side under MAJOR_ONLY or when
            // there is no minor model, the minor side under MINOR_ONLY or when there is no major
            // model, and otherwise by preference. For example, both present under
            // MERGE_PREFERRING_MINOR take the minor model's OrderID. With both present and any
            // other mode, the values set at creation stay.
            if(majorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MAJOR_ONLY || minorModel == null)) {
                resultingModel.ChangeLogActive = majorModel.ChangeLogActive;
                resultingModel.OrderID = majorModel.OrderID;
            } else if(minorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MINOR_ONLY || majorModel == null)) {
                resultingModel.ChangeLogActive = minorModel.ChangeLogActive;
                resultingModel.OrderID = minorModel.OrderID;
            } else if(mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MAJOR) {
                // The fallbacks to false and 0 apply only when both models are null, since a
                // single present side is caught by the branches above.
                resultingModel.ChangeLogActive = majorModel?.ChangeLogActive ?? minorModel?.ChangeLogActive ?? false;
                resultingModel.OrderID = majorModel?.OrderID ?? minorModel?.OrderID ?? 0;
            } else if(mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MINOR) {
                resultingModel.ChangeLogActive = minorModel?.ChangeLogActive ?? majorModel?.ChangeLogActive ?? false;
                resultingModel.OrderID = minorModel?.OrderID ?? majorModel?.OrderID ?? 0;
            }

            // Both ends are merged with both force flags set, so an end present on only one side
            // is kept. Differing ends are resolved by DetailsMergeMode, which can yield null, and
            // the result is cast to the expected type.
            if(majorClassModel != null || minorClassModel != null) {
                SMMetaClass classModel = 
                    (SMMetaClass)merger.MergeModelIfSameIdentifier (majorClassModel, minorClassModel, mergeArgs, true, true);
                resultingModel.MetaClass = classModel;
            }
            if(majorProperty != null || minorProperty != null) {
                SMMetaProperty metaProperty =
                    (SMMetaProperty)merger.MergeModelIfSameIdentifier (majorProperty, minorProperty, mergeArgs, true, true);
                resultingModel.MetaProperty = metaProperty;
            }
		}
        #endregion
		
	}
#endregion
}
