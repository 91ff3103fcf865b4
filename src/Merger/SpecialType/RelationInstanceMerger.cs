/*
 * Merges a relation instance from a major and a minor version. CreateResultingModel copies the
 * reference model's identity, its left and right instances and its relation. MergeDependencies
 * then replaces all three links with results from the SmartModelMerger it is given. No scalar
 * fields are merged by merge mode.
 */
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
    //--------------------------------------------------------------------
    public class RelationInstanceMerger : SpecialTypeMerger<SMRelationInstance>
    {
        protected override SMRelationInstance CreateResultingModel(SMRelationInstance referenceModel)
        {
            SMRelationInstance relationInstance = CommonAccess.SmartModelFactory
                .CreateRelationInstanceSmartModel(
                    referenceModel.UBIKID,
                    referenceModel.Namespace,
                    referenceModel.Name,
                    referenceModel.Description,
                    referenceModel.LeftInstance,
                    referenceModel.RightInstance,
                    referenceModel.Relation);

            return relationInstance;
        }

        protected override void MergeDependencies(
            SMRelationInstance resultingModel,
            SmartModelMerger merger,
            SMRelationInstance majorModel,
            SMRelationInstance minorModel,
            MergeArguments mergeArgs,
            bool forceAddMajor,
            bool forceAddMinor)
        {
            // Links are held as SMObject and cast back after merging, and an absent side
            // contributes nulls.
            SMObject leftInstanceMajor = null;
            SMObject leftInstanceMinor = null;
            SMObject rightInstanceMajor = null;
            SMObject rightInstanceMinor = null;
            SMObject metaRelationMajor = null;
            SMObject metaRelationMinor = null;

            if (majorModel != null)
            {
                leftInstanceMajor = majorModel.LeftInstance;
                rightInstanceMajor = majorModel.RightInstance;
                metaRelationMajor = majorModel.Relation;
            }

            if (minorModel != null)
            {
                leftInstanceMinor = minorModel.LeftInstance;
                rightInstanceMinor = minorModel.RightInstance;
                metaRelationMinor = minorModel.Relation;
            }

            // All three links are merged with both force flags true, ignoring the caller's flags,
            // and without a null check. A null result casts fine, but another type throws
            // InvalidCastException.
            resultingModel.LeftInstance = (SMInstance)merger
                .MergeModelIfSameIdentifier(
                    leftInstanceMajor, 
                    leftInstanceMinor, 
                    mergeArgs,
                    true,
                    true);

            resultingModel.RightInstance = (SMInstance)merger
                .MergeModelIfSameIdentifier(
                    rightInstanceMajor, 
                    rightInstanceMinor, 
                    mergeArgs,
                    true,
                    true);

            // The relation result must cast to SMRelation.
            resultingModel.Relation = (SMRelation)merger
                .MergeModelIfSameIdentifier(
                    metaRelationMajor,
                    metaRelationMinor,
                    mergeArgs,
                    true,
                    true);
        }

    }
}
