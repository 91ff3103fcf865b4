/*
 * Merges two versions of a workflow. CreateResultingModel copies identity fields and XAML from the
 * reference model, and MergeDependencies chooses XAML by DetailsMergeMode. There are no dependent
 * models to merge.
 */
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
    public class WorkflowMerger : SpecialTypeMerger<SMWorkflow>
    {

        #region Merge
        /// <summary>
        /// With both models present, the preferring modes use the preferred XAML unless it is null.
        /// If no branch matches, for example with both models null under MAJOR_ONLY, XAML keeps its
        /// created value.
        /// </summary>
        protected override void MergeDependencies(SMWorkflow resultingModel, SmartModelMerger merger, SMWorkflow majorModel, SMWorkflow minorModel, MergeArguments mergeArgs, bool forceAddMajor, bool forceAddMinor)
        {
            // merge detail fields
            // full or partial result merge
            if (majorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MAJOR_ONLY || minorModel == null))
                resultingModel.XAML = majorModel.XAML;
            else if (minorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MINOR_ONLY || majorModel == null))
                resultingModel.XAML = minorModel.XAML;
            else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MAJOR)
                resultingModel.XAML = majorModel?.XAML ?? minorModel?.XAML;
            else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MINOR)
                resultingModel.XAML = minorModel?.XAML ?? majorModel?.XAML;
        }

        /// <summary>
        /// The reference model's XAML is the starting value that MergeDependencies may overwrite.
        /// </summary>
        protected override SMWorkflow CreateResultingModel(SMWorkflow referenceModel)
        {
            SMWorkflow workflow = CommonAccess.SmartModelFactory.CreateWorkflowSmartModel(referenceModel.UBIKID, referenceModel.Namespace, referenceModel.Name,
                referenceModel.Description, referenceModel.XAML);

            return workflow;
        }
        #endregion
    }
}
