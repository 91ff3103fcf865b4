/*
 * Merges two selective-list models. The factory creates the list from the reference model's
 * identity and data type. MergeDependencies merges the selective items of both sides, points each
 * merged item back at the new list, and then picks DataType according to the details merge mode.
 */
namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
    using CYVIVEX.SmartModelling.Common.Models;
    using CYVIVEX.SmartModelling.Common.Models.MetaProperties;

    public class SelectiveListMerger : SpecialTypeMerger<SMSelectiveList>
    {
        protected override void MergeDependencies(SMSelectiveList resultingModel, SmartModelMerger merger, SMSelectiveList majorModel, SMSelectiveList minorModel, MergeArguments mergeArgs, bool forceAddMajor, bool forceAddMinor)
        {
            SMCollection<SMSelectiveItem> majorSelectiveItems = null;
            if (majorModel != null)
            {
                majorSelectiveItems = majorModel.SelectiveItems;
            }

            SMCollection<SMSelectiveItem> minorSelectiveItems = null;
            if (minorModel != null)
            {
                minorSelectiveItems = minorModel.SelectiveItems;
            }

            SMCollection<SMSelectiveItem> selectiveItems = merger.MergeLists(majorSelectiveItems, minorSelectiveItems, mergeArgs, forceAddMinor, forceAddMajor);
            // Pointing every item at resultingModel makes each item's SelectiveList match the
            // collection it is stored in.
            foreach (SMSelectiveItem selectiveItem in selectiveItems)
            {
                selectiveItem.SelectiveList = resultingModel;
            }

            resultingModel.SelectiveItems = selectiveItems;

            // DataType was already passed to the factory in CreateResultingModel; here the chosen
            // side replaces it. A mode outside the four handled, with both models present, leaves
            // whatever CreateResultingModel produced.
            if (majorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MAJOR_ONLY || minorModel == null))
            {
                resultingModel.DataType = majorModel.DataType;
            }
            else if (minorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MINOR_ONLY || majorModel == null))
            {
                resultingModel.DataType = minorModel.DataType;
            }
            else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MAJOR)
            {
                resultingModel.DataType = majorModel?.DataType ?? minorModel?.DataType;
            }
            else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MINOR)
            {
                resultingModel.DataType = minorModel?.DataType ?? majorModel?.DataType;
            }
        }

        protected override SMSelectiveList CreateResultingModel(SMSelectiveList referenceModel)
        {
            SMSelectiveList resultingModel = CommonAccess.SmartModelFactory.CreateSelectiveListSmartModel(referenceModel.UBIKID, referenceModel.Namespace, referenceModel.Name, referenceModel.Description, referenceModel.DataType);
            return resultingModel;
        }
    }
}
