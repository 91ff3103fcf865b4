/*
 * Merges a relation from a major and a minor version. CreateResultingModel copies the reference
 * model's identity and its left and right target meta classes, and MergeDependencies replaces both
 * targets with results from the SmartModelMerger it is given.
 */
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
    //--------------------------------------------------------------------
    public class RelationMerger : SpecialTypeMerger<SMRelation>
    {
        protected override SMRelation CreateResultingModel(SMRelation referenceModel)
        {
            SMRelation relation = CommonAccess.SmartModelFactory
                .CreateRelationSmartModel(
                    referenceModel.UBIKID,
                    referenceModel.Namespace,
                    referenceModel.Name,
                    referenceModel.Description,
                    referenceModel.LeftTargetMetaClass,
                    referenceModel.RightTargetMetaClass);

            return relation;
        }

        protected override void MergeDependencies(
            SMRelation resultingModel,
            SmartModelMerger merger,
            SMRelation majorModel,
            SMRelation minorModel,
            MergeArguments mergeArgs,
            bool forceAddMajor,
            bool forceAddMinor)
        {
            // These hold each side's targets and stay null when that side is absent.
            SMObject leftTargetMetaClassMajor = null;
            SMObject leftTargetMetaClassMinor = null;
            SMObject rightTargetMetaClassMajor = null;
            SMObject rightTargetMetaClassMinor = null;

            if (majorModel != null)
            {
                leftTargetMetaClassMajor = majorModel.LeftTargetMetaClass;
                rightTargetMetaClassMajor = majorModel.RightTargetMetaClass;
            }

            if (minorModel != null)
            {
                leftTargetMetaClassMinor = minorModel.LeftTargetMetaClass;
                rightTargetMetaClassMinor = minorModel.RightTargetMetaClass;
            }

            // Both targets are merged with force flags true, ignoring the caller's flags, and
            // without null checks. Each result must cast to SMMetaClass.
            resultingModel.LeftTargetMetaClass = (SMMetaClass)merger
                .MergeModelIfSameIdentifier(
                    leftTargetMetaClassMajor,
                    leftTargetMetaClassMinor,
                    mergeArgs,
                    true,
                    true);

            // The right target follows the same rule as the left.
            resultingModel.RightTargetMetaClass = (SMMetaClass)merger
                .MergeModelIfSameIdentifier(
                    rightTargetMetaClassMajor,
                    rightTargetMetaClassMinor,
                    mergeArgs,
                    true,
                    true);
        }
    }
}
