/*
 * Merges two versions of a unit item. CreateResultingModel builds the result from the reference
 * model's identity fields, Factor, Offset, Symbol and UnitBase. MergeDependencies then sets
 * UnitBase to the merger's result for the two UnitBase units and picks Factor, Symbol and Offset
 * from one side according to DetailsMergeMode.
 */
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
    public class UnitItemMerger : SpecialTypeMerger<SMUnitItem>
    {
        #region Merge
        protected override void MergeDependencies(SMUnitItem resultingModel, SmartModelMerger merger, SMUnitItem majorModel, SMUnitItem minorModel, MergeArguments mergeArgs, bool forceAddMajor, bool forceAddMinor)
        {
            // identify potential dependencies in major & minor models
            SMUnit majorUnitBase = null;
            // Either model may be null, in which case its UnitBase local stays null.
            if (majorModel != null) majorUnitBase = majorModel.UnitBase;

            SMUnit minorUnitBase = null;
            if (minorModel != null) minorUnitBase = minorModel.UnitBase;

            // Merge Dependencies
            SMUnit unitBaseMerge = merger.MergeModelIfSameIdentifier(majorUnitBase, minorUnitBase, mergeArgs, true, true);
            // When UnitMerger merges the owning unit, it afterwards reassigns each merged item's
            // UnitBase to the new unit.
            resultingModel.UnitBase = unitBaseMerge;

            // merge detail fields
            // full or partial result merge
            if (majorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MAJOR_ONLY || minorModel == null))
            {
                resultingModel.Factor = majorModel.Factor;
                resultingModel.Symbol = majorModel.Symbol;
                resultingModel.Offset = majorModel.Offset;
            }
            else if (minorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MINOR_ONLY || majorModel == null))
            {
                resultingModel.Factor = minorModel.Factor;
                resultingModel.Symbol = minorModel.Symbol;
                resultingModel.Offset = minorModel.Offset;
            }
            else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MAJOR)
            {
                // The first two branches handle a single null side, so the 1.0 factor and 0.0
                // offset fallbacks apply only when both models are null; Symbol then becomes null.
                resultingModel.Factor = majorModel != null ? majorModel.Factor : (minorModel != null ? minorModel.Factor : 1.0);
                resultingModel.Offset = majorModel != null ? majorModel.Offset: (minorModel != null ? minorModel.Offset : 0.0);
                // Symbol uses ??, so a null major Symbol falls back to the minor one. Factor and
                // Offset, by contrast, take the major model's values whenever that model exists.
                resultingModel.Symbol = majorModel?.Symbol ?? minorModel?.Symbol;
            }
            else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MINOR)
            {
                // This mirrors the branch above, preferring the minor model.
                resultingModel.Factor = minorModel != null ? minorModel.Factor : (majorModel != null ? majorModel.Factor : 1.0);
                resultingModel.Offset = minorModel != null ? minorModel.Offset : (majorModel != null ? majorModel.Offset : 0.0);
                resultingModel.Symbol = minorModel?.Symbol ?? majorModel?.Symbol;
            }
        }

        protected override SMUnitItem CreateResultingModel(SMUnitItem referenceModel)
        {
            SMUnitItem unitItem = CommonAccess.SmartModelFactory.CreateUnitItemSmartModel(referenceModel.UBIKID, referenceModel.Namespace, referenceModel.Name, referenceModel.Description,
                referenceModel.Factor, referenceModel.Offset, referenceModel.Symbol, referenceModel.UnitBase);

            return unitItem;
        }

        #endregion
    }
}
