/*
 * Builds the merged form of a meta proxy from a major and a minor version, either of which may be
 * null. CreateResultingModel makes a new meta proxy that carries the reference model's identity
 * fields. MergeDependencies then fills in the rest: it picks the ExternalID by the details merge
 * mode, and it passes the target meta class and the parent to the SmartModelMerger it is given. It
 * also merges the two property collections through MergeLists and puts the merged collection on
 * the result.
 */
using CYVIVEX.SmartModelling.Common.Merger;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.SmartModels.Models.Proxy;

namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
    //--------------------------------------------------------------------
    public class MetaProxyMerger : SpecialTypeMerger<SMMetaProxy>
    {
        /// <summary>
        /// Only the identity fields and ExternalID come from the reference model, and the last
        /// factory argument is passed as null. The target meta class, parent and properties are
        /// left to MergeDependencies.
        /// </summary>
        protected override SMMetaProxy CreateResultingModel(SMMetaProxy referenceModel)
        {
            return CommonAccess.SmartModelFactory
                .CreateMetaProxySmartModel(
                    referenceModel.UBIKID,
                    referenceModel.Namespace,
                    referenceModel.Name,
                    referenceModel.Description,
                    referenceModel.ExternalID,
                    null);
        }

        protected override void MergeDependencies(
            SMMetaProxy resultingModel,
            SmartModelMerger merger,
            SMMetaProxy majorModel,
            SMMetaProxy minorModel,
            MergeArguments mergeArgs,
            bool forceAddMajor,
            bool forceAddMinor)
        {
            // Each side's links are collected up front, so a missing side simply contributes nulls
            // to the merges below.
            SMObject targetMetaClassMajor = null;
            SMObject targetMetaClassMinor = null;
            SMObject parentMajor = null;
            SMObject parentMinor = null;
            SMCollection<SMMetaProxyProperty> propertiesMajor = null;
            SMCollection<SMMetaProxyProperty> propertiesMinor = null;

            if (majorModel != null)
            {
                parentMajor = majorModel.Parent;
                targetMetaClassMajor = majorModel.TargetMetaClass;
                propertiesMajor = majorModel.MetaProxyProperties;
            }

            if (minorModel != null)
            {
                parentMinor = minorModel.Parent;
                targetMetaClassMinor = minorModel.TargetMetaClass;
                propertiesMinor = minorModel.MetaProxyProperties;
            }

            //-----------------------------------

            if(majorModel != null &&
                (mergeArgs.DetailsMergeMode == MergeMode.MAJOR_ONLY ||
                minorModel == null))
            {
                // A side-only mode wins only when that side exists, and a missing opposite side
                // also selects this branch. Example: mode MINOR_ONLY with minor null and major
                // present lands here, because minorModel == null.
                resultingModel.ExternalID = majorModel.ExternalID;
            }
            else if(minorModel != null &&
                (mergeArgs.DetailsMergeMode == MergeMode.MINOR_ONLY ||
                majorModel == null))
            {
                // Example: mode MAJOR_ONLY with major null fails the first test and takes the
                // minor value here.
                resultingModel.ExternalID = minorModel.ExternalID;
            }
            else if(mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MAJOR)
            {
                // This branch is reached when both sides exist in this mode, or when both are
                // null, which is why the null-conditional reads are needed. The ?? falls back to
                // the minor ID only when the major one is null.
                resultingModel.ExternalID = majorModel?.ExternalID ?? minorModel?.ExternalID;
            }
            else if(mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MINOR)
            {
                resultingModel.ExternalID = minorModel?.ExternalID ?? majorModel?.ExternalID;
            }

            //-----------------------------------

            SMMetaClass metaClass = (SMMetaClass)merger
                .MergeModelIfSameIdentifier(
                    targetMetaClassMajor,
                    targetMetaClassMinor,
                    mergeArgs,
                    forceAddMinor,
                    forceAddMajor);

            // The merger's result is cast to SMMetaClass. A null result casts without error, but
            // any other type throws InvalidCastException.
            resultingModel.TargetMetaClass = metaClass;

            //-----------------------------------

            SMMetaProxy parentMetaProxy = (SMMetaProxy)merger
                .MergeModelIfSameIdentifier(
                    parentMajor,
                    parentMinor,
                    mergeArgs,
                    forceAddMinor,
                    forceAddMajor);

            // The parent is merged the same way, and its result must come back as a meta proxy.
            resultingModel.Parent = parentMetaProxy;

            //-----------------------------------

            SMCollection<SMMetaProxyProperty> resultingList = merger.MergeLists(
                propertiesMajor,
                propertiesMinor,
                mergeArgs,
                forceAddMinor,
                forceAddMajor);

            // The merged collection replaces the property list on the result as a whole.
            resultingModel.MetaProxyProperties = resultingList;

        }

    }

}
