/*
 * Merges a meta proxy property from a major and a minor version, and a null side is tolerated
 * throughout. CreateResultingModel starts a new property from the reference model's identity and
 * mapping fields and passes its owning meta proxy through. MergeDependencies then overwrites the
 * six mapping fields with values chosen by the details merge mode. After that it merges the owning
 * meta proxy and the reference target meta proxy again through the SmartModelMerger it is given.
 */
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.SmartModels.Models.Proxy;

namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
    //--------------------------------------------------------------------
    public class MetaProxyPropertyMerger : SpecialTypeMerger<SMMetaProxyProperty>
    {
        /// <summary>
        /// The factory receives every mapping field of the reference model plus its MetaProxy, and
        /// the argument just before MetaProxy is passed as null.
        /// </summary>
        protected override SMMetaProxyProperty CreateResultingModel(SMMetaProxyProperty referenceModel)
        {
            return CommonAccess.SmartModelFactory
                .CreateMetaProxyPropertySmartModel(
                    referenceModel.UBIKID,
                    referenceModel.Namespace,
                    referenceModel.Name,
                    referenceModel.Description,
                    referenceModel.CYVIVEXPropertyName,
                    referenceModel.DataType,
                    referenceModel.ExternalPropertyID,
                    referenceModel.IsExternalPrimaryKey,
                    referenceModel.Export,
                    referenceModel.Import,
                    null,
                    referenceModel.MetaProxy);
        }

        protected override void MergeDependencies(
            SMMetaProxyProperty resultingModel,
            SmartModelMerger merger,
            SMMetaProxyProperty majorModel,
            SMMetaProxyProperty minorModel,
            MergeArguments mergeArgs,
            bool forceAddMajor, bool forceAddMinor)
        {
            // These hold each side's links and stay null when that side is absent.
            SMMetaProxy majorMetaProxy = null;
            SMMetaProxy minorMetaProxy = null;
            SMMetaProxy majorReferenceTargetMetaProxy = null;
            SMMetaProxy minorReferenceTargetMetaProxy = null;

            if (majorModel != null)
            {
                majorMetaProxy = majorModel.MetaProxy;
                majorReferenceTargetMetaProxy = majorModel.ReferenceTargetMetaProxy;
            }

            if (minorModel != null)
            {
                minorMetaProxy = minorModel.MetaProxy;
                minorReferenceTargetMetaProxy = minorModel.ReferenceTargetMetaProxy;
            }

            //---------------------------------------------------------------------
            if(majorModel != null &&
                (mergeArgs.DetailsMergeMode == MergeMode.MAJOR_ONLY ||
                minorModel == null))
            {
                // In the two side-only branches all six fields are copied from one side together,
                // so they are never mixed there.
                resultingModel.CYVIVEXPropertyName = majorModel.CYVIVEXPropertyName;
                resultingModel.ExternalPropertyID = majorModel.ExternalPropertyID;
                resultingModel.Import = majorModel.Import;
                resultingModel.Export = majorModel.Export;
                resultingModel.IsExternalPrimaryKey = majorModel.IsExternalPrimaryKey;
                resultingModel.DataType = majorModel.DataType;
            }
            else if(minorModel != null &&
                (mergeArgs.DetailsMergeMode == MergeMode.MINOR_ONLY ||
                majorModel == null))
            {
                resultingModel.CYVIVEXPropertyName = minorModel.CYVIVEXPropertyName;
                resultingModel.ExternalPropertyID = minorModel.ExternalPropertyID;
                resultingModel.Import = minorModel.Import;
                resultingModel.Export = minorModel.Export;
                resultingModel.IsExternalPrimaryKey = minorModel.IsExternalPrimaryKey;
                resultingModel.DataType = minorModel.DataType;
            }
            else if(mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MAJOR)
            {
                // In the preferring branches each field falls back on its own. The result can
                // therefore mix sides when the preferred side holds nulls in some fields.
                resultingModel.CYVIVEXPropertyName = majorModel?.CYVIVEXPropertyName ?? minorModel?.CYVIVEXPropertyName;
                resultingModel.ExternalPropertyID = majorModel?.ExternalPropertyID ?? minorModel?.ExternalPropertyID;
                // The ?? operator skips only null, not false. With both sides present, a major
                // Import of false and a minor Import of true give false. The trailing false
                // applies only when neither side yields a value.
                resultingModel.Import = majorModel?.Import ?? minorModel?.Import ?? false;
                resultingModel.Export = majorModel?.Export ?? minorModel?.Export ?? false;
                resultingModel.IsExternalPrimaryKey = majorModel?.IsExternalPrimaryKey ?? minorModel?.IsExternalPrimaryKey ?? false;
                resultingModel.DataType = majorModel?.DataType ?? minorModel?.DataType;
            }
            else if(mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MINOR)
            {
                resultingModel.CYVIVEXPropertyName = minorModel?.CYVIVEXPropertyName ?? majorModel?.CYVIVEXPropertyName;
                resultingModel.ExternalPropertyID = minorModel?.ExternalPropertyID ?? majorModel?.ExternalPropertyID;
                resultingModel.Import = minorModel?.Import ?? majorModel?.Import ?? false;
                resultingModel.Export = minorModel?.Export ?? majorModel?.Export ?? false;
                resultingModel.IsExternalPrimaryKey = minorModel?.IsExternalPrimaryKey ?? majorModel?.IsExternalPrimaryKey ?? false;
                resultingModel.DataType = minorModel?.DataType ?? majorModel?.DataType;
            }

            //-----------------------------------
            SMMetaProxy metaProxy = merger
                .MergeModelIfSameIdentifier(
                    majorMetaProxy, 
                    minorMetaProxy, 
                    mergeArgs, 
                    forceAddMinor, 
                    forceAddMajor);

            // The owning meta proxy is merged without a null check, even when both sides lack one.
            // In that case the result is whatever MergeModelIfSameIdentifier returns for two
            // nulls.
            resultingModel.MetaProxy = metaProxy;


            //-----------------------------------
            SMMetaProxy targetMetaProxy = merger
                .MergeModelIfSameIdentifier(
                    majorReferenceTargetMetaProxy,
                    minorReferenceTargetMetaProxy,
                    mergeArgs,
                    forceAddMinor,
                    forceAddMajor);

            // The reference target meta proxy is handled the same way as the owning one, also
            // without a null check.
            resultingModel.ReferenceTargetMetaProxy = targetMetaProxy;
        }
    }
}
