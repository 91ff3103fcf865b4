/*
 * Builds a merged application model from a major and a minor application, either of which may be
 * null. CreateResultingModel copies the reference model's identifier, namespace, name and
 * description through the shared factory. MergeDependencies then combines the two context
 * collections with SmartModelMerger.MergeLists and assigns the result to the new application.
 */
namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
    using CYVIVEX.SmartModelling.Common.Models;

    public class ApplicationMerger : SpecialTypeMerger<SMApplication>
    {
        protected override void MergeDependencies(SMApplication resultingModel, SmartModelMerger merger, SMApplication majorModel, SMApplication minorModel, MergeArguments mergeArgs, bool forceAddMajor, bool forceAddMinor)
        {
            // A missing model contributes a null list, so MergeLists receives null for that side
            // instead of a property read failing here.
            SMCollection<SMContext> majorContexts = null;
            if (majorModel != null)
            {
                majorContexts = majorModel.Contexts;
            }

            SMCollection<SMContext> minorContexts = null;
            if (minorModel != null)
            {
                minorContexts = minorModel.Contexts;
            }

            SMCollection<SMContext> contexts = merger.MergeLists(majorContexts, minorContexts, mergeArgs,
                forceAddMinor, forceAddMajor);

            resultingModel.Contexts = contexts;
        }

        protected override SMApplication CreateResultingModel(SMApplication referenceModel)
        {
            SMApplication resultingModel = CommonAccess.SmartModelFactory.CreateApplicationSmartModel(referenceModel.UBIKID, referenceModel.Namespace, referenceModel.Name, referenceModel.Description);
            return resultingModel;
        }
    }
}
