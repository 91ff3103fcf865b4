/*
 * Merges two versions of a selective item, either of which may be null. CreateResultingModel
 * copies identity fields, Value and SelectiveList from the reference model. MergeDependencies
 * replaces SelectiveList with the merger's result for the two lists. Value comes from the major
 * side under MAJOR_ONLY or when minor is missing, and from the minor side under MINOR_ONLY or when
 * major is missing. Otherwise it is the preferred side's Value, falling back to the other side's
 * when null.
 */
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
    public class SelectiveItemMerger : SpecialTypeMerger<SMSelectiveItem>
    {
        #region Merge
        protected override void MergeDependencies(SMSelectiveItem resultingModel, SmartModelMerger merger, SMSelectiveItem majorModel, SMSelectiveItem minorModel, MergeArguments mergeArgs, bool forceAddMajor, bool forceAddMinor)
        {
            // identify potential dependencies in major & minor models
            SMSelectiveList majorSelectiveList = null;
            // A null model leaves its list null, so the merger gets null for that side.
            if (majorModel != null) majorSelectiveList = majorModel.SelectiveList;

            SMSelectiveList minorSelectiveList = null;
            if (minorModel != null) minorSelectiveList = minorModel.SelectiveList;

            // Merge Dependencies
            resultingModel.SelectiveList = merger.MergeModelIfSameIdentifier(majorSelectiveList, minorSelectiveList, mergeArgs, true, true);

            // merge detail fields
            // full or partial result merge
            if (majorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MAJOR_ONLY || minorModel == null))
                resultingModel.Value = majorModel.Value;
            else if (minorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MINOR_ONLY || majorModel == null))
                resultingModel.Value = minorModel.Value;
            else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MAJOR)
                resultingModel.Value = majorModel?.Value ?? minorModel?.Value;
            else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MINOR)
                resultingModel.Value = minorModel?.Value ?? majorModel?.Value;
        }

        /// <summary>
        /// The factory gets null as its last argument, and SelectiveList is then assigned from the
        /// reference model. MergeDependencies later replaces it with the merged list.
        /// </summary>
        protected override SMSelectiveItem CreateResultingModel(SMSelectiveItem referenceModel)
        {
            SMSelectiveItem selectiveItem = CommonAccess.SmartModelFactory.CreateSelectiveItemSmartModel(referenceModel.UBIKID, referenceModel.Namespace, referenceModel.Name, referenceModel.Description,
                referenceModel.Value, null);

            selectiveItem.SelectiveList = referenceModel.SelectiveList;

            return selectiveItem;
        }
        #endregion
    }
}
