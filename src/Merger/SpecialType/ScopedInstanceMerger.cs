/*
 * Merges two versions of a scoped instance. CreateResultingModel seeds the result with the
 * reference model's SMObject and MetaClassScope. MergeDependencies replaces each of these with a
 * merged version only when at least one side supplies it, so a pair of nulls keeps the seeded
 * value. Children are always merged as a list, and the caller's force flags are handed on to every
 * merge call.
 */
using CYVIVEX.SmartModelling.Common.Models.ACM;

namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
    public class ScopedInstanceMerger : SpecialTypeMerger<SMScopedInstance>
    {
        /// <summary>
        /// Only SMObject and MetaClassScope are copied here; Children is set later by
        /// MergeDependencies.
        /// </summary>
        protected override SMScopedInstance CreateResultingModel(SMScopedInstance referenceModel)
        {
            return CommonAccess.SmartModelFactory.CreateScopedInstanceSmartModel(referenceModel.SMObject, referenceModel.MetaClassScope);
        }

        #region Merge
        protected override void MergeDependencies(SMScopedInstance resultingModel, SmartModelMerger merger, SMScopedInstance majorModel, SMScopedInstance minorModel, MergeArguments mergeArgs, bool forceAddMajor, bool forceAddMinor)
        {
            // identify potential dependencies in major & minor models
            Models.SMInstance majorSMObject = null; Models.ACM.SMScopedMetaClass majorMetaClassScope = null; Models.SMCollection<SMScopedInstance> majorChildren = null;

            // Either model may be null. Its locals then stay null, and the merge treats that side
            // as absent.
            if (majorModel != null) { majorChildren = majorModel.Children; majorMetaClassScope = majorModel.MetaClassScope; majorSMObject = majorModel.SMObject; }

            Models.SMInstance minorSMObject = null; Models.ACM.SMScopedMetaClass minorMetaClassScope = null; Models.SMCollection<SMScopedInstance> minorChildren = null;

            if (minorModel != null) { minorChildren = minorModel.Children; minorMetaClassScope = minorModel.MetaClassScope; minorSMObject = minorModel.SMObject; }

            // Merge Dependencies
            if (majorSMObject != null || minorSMObject != null)
            {
                Models.SMInstance mergedSMObject = merger.MergeModelIfSameIdentifier(majorSMObject, minorSMObject, mergeArgs, forceAddMinor, forceAddMajor);
                resultingModel.SMObject = mergedSMObject;
            }
            if (majorMetaClassScope != null || minorMetaClassScope != null)
            {
                Models.ACM.SMScopedMetaClass mergedMetaClassScope = merger.MergeModelIfSameIdentifier(majorMetaClassScope, minorMetaClassScope, mergeArgs, forceAddMinor, forceAddMajor);
                resultingModel.MetaClassScope = mergedMetaClassScope;
            }

            // Unlike the two references above, Children is reassigned even when neither side has a
            // child list.
            Models.SMCollection<SMScopedInstance> mergedChildren = merger.MergeLists(majorChildren, minorChildren, mergeArgs, forceAddMinor, forceAddMajor);
            resultingModel.Children = mergedChildren;
        }
        #endregion
    }
}
