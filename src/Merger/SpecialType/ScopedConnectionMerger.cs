/*
 * Builds a merged scoped connection from a major and a minor version. CreateResultingModel creates
 * the result through the factory from one reference model's identity fields and references, and
 * MergeDependencies then fills it from both versions, either of which may be null. UsesRelation
 * comes from the major side under MAJOR_ONLY or when minor is missing, and from the minor side
 * under MINOR_ONLY or when major is missing. Otherwise it comes from the side the mode prefers, or
 * false if both are null. If no branch matches, it is left as created.
 */
using CYVIVEX.SmartModelling.Common.Models.ACM;

namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
    public class ScopedConnectionMerger : SpecialTypeMerger<SMScopedConnection>
    {
        /// <summary>
        /// This uses the reference model's unmerged Parent, Child, Context and SMObject.
        /// MergeDependencies below overwrites all four with merged versions.
        /// </summary>
        protected override SMScopedConnection CreateResultingModel(SMScopedConnection referenceModel)
        {
            SMScopedConnection scopedConnection = CommonAccess.SmartModelFactory.CreateScopedConnectionSmartModel(referenceModel.UBIKID, referenceModel.Namespace, referenceModel.Name, referenceModel.Description,
                referenceModel.Parent, referenceModel.Child, referenceModel.Context, referenceModel.SMObject);

            return scopedConnection;
        }

        #region Merge
        protected override void MergeDependencies(SMScopedConnection resultingModel, SmartModelMerger merger, SMScopedConnection majorModel, SMScopedConnection minorModel, MergeArguments mergeArgs, bool forceAddMajor, bool forceAddMinor)
        {
            // identify potential dependencies in major & minor models
            Models.SMObject majorSMObject = null; Models.SMObject minorSMObject = null;
            Models.SMMetaClass majorParent = null; Models.SMMetaClass minorParent = null;
            Models.SMMetaClass majorChild = null; Models.SMMetaClass minorChild = null;
            Models.SMContext majorContext = null; Models.SMContext minorContext = null;
            // Each reference goes into a local that stays null for an absent side. The merge calls
            // below then receive a null argument instead of dereferencing a missing model.
            if (majorModel != null) { majorChild = majorModel.Child; majorParent = majorModel.Parent; majorSMObject = majorModel.SMObject; majorContext = majorModel.Context; }
            if (minorModel != null) { minorChild = minorModel.Child; minorParent = minorModel.Parent; minorSMObject = minorModel.SMObject; minorContext = minorModel.Context; }

            // detail merge
            if (majorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MAJOR_ONLY || minorModel == null))
                resultingModel.UsesRelation = majorModel.UsesRelation;
            else if (minorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MINOR_ONLY || majorModel == null))
                resultingModel.UsesRelation = minorModel.UsesRelation;
            else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MAJOR)
                resultingModel.UsesRelation = majorModel != null ? majorModel.UsesRelation : minorModel != null ? minorModel.UsesRelation : false;
            else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MINOR)
                resultingModel.UsesRelation = minorModel != null ? minorModel.UsesRelation : majorModel != null ? majorModel.UsesRelation : false;

            // Merge Dependencies
            resultingModel.Context = merger.MergeModelIfSameIdentifier<Models.SMContext>(majorContext, minorContext, mergeArgs, true, true);

            // Each reference pair is merged on its own, like Context above. The incoming
            // forceAddMajor and forceAddMinor flags are not used here, because true is always
            // passed for both.
            resultingModel.SMObject = merger.MergeModelIfSameIdentifier(majorSMObject, minorSMObject, mergeArgs, true, true);
            resultingModel.Parent = merger.MergeModelIfSameIdentifier(majorParent, minorParent, mergeArgs, true, true);
            resultingModel.Child = merger.MergeModelIfSameIdentifier(majorChild, minorChild, mergeArgs, true, true);
        }
        #endregion
    }
}
