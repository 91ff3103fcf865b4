/*
 * Merges two versions of a unit together with its unit items. Symbol is chosen by
 * DetailsMergeMode, and the two UnitItems collections are merged by the shared merger. Every
 * merged item's UnitBase is then pointed at the resulting unit, so the items belong to the new
 * object rather than to either source.
 */
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
    public class UnitMerger : SpecialTypeMerger<SMUnit>
    {
        #region Merge
        protected override void MergeDependencies(SMUnit resultingModel, SmartModelMerger merger, SMUnit majorModel, SMUnit minorModel, MergeArguments mergeArgs, bool forceAddMajor, bool forceAddMinor)
        {
            // identify potential dependencies in major & minor models
            SMCollection<SMUnitItem> majorUnitItems = null;
            // An absent model leaves its item collection null for MergeLists.
            if (majorModel != null) majorUnitItems = majorModel.UnitItems;

            SMCollection<SMUnitItem> minorUnitItems = null;
            if (minorModel != null) minorUnitItems = minorModel.UnitItems;

            // merge detail fields
            // full or partial result merge
            if (majorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MAJOR_ONLY || minorModel == null))
                resultingModel.Symbol = majorModel.Symbol;
            else if (minorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MINOR_ONLY || majorModel == null))
                resultingModel.Symbol = minorModel.Symbol;
            else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MAJOR)
                resultingModel.Symbol = majorModel?.Symbol ?? minorModel?.Symbol;
            else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MINOR)
                resultingModel.Symbol = minorModel?.Symbol ?? majorModel?.Symbol;

            // Merge Dependencies
            SMCollection<SMUnitItem> itemList = merger.MergeLists(majorUnitItems, minorUnitItems, mergeArgs, forceAddMinor, forceAddMajor);
            // Without this loop, the merged items would keep the UnitBase set during their own
            // merge. UnitItemMerger derives that value from the source items' units rather than
            // from this result.
            foreach(SMUnitItem item in itemList)
            {
                item.UnitBase = resultingModel;
            }
            resultingModel.UnitItems = itemList;
        }

        /// <summary>
        /// UnitItems is not passed to the factory; MergeDependencies assigns the merged list.
        /// </summary>
        protected override SMUnit CreateResultingModel(SMUnit referenceModel)
        {
            SMUnit unitBase = CommonAccess.SmartModelFactory.CreateUnitBaseSmartModel(referenceModel.UBIKID, referenceModel.Namespace, referenceModel.Name,
                referenceModel.Description, referenceModel.Symbol);

            return unitBase;
        }
        #endregion
    }
}
