/*
 * Merges two meta-property models, either of which may be null. CreateResultingModel seeds the
 * result with the reference model's identity, data type, read-only flag and multi-language flag.
 * MergeDependencies then overwrites ten detail fields from one side or the other according to the
 * details merge mode. It also merges the unit item and the selective list as single referenced
 * objects.
 */
namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
    using CYVIVEX.SmartModelling.Common.Models;
    using CYVIVEX.SmartModelling.Common.Models.MetaProperties;

    public class MetaPropertyMerger : SpecialTypeMerger<SMMetaProperty>
    {
        protected override SMMetaProperty CreateResultingModel(SMMetaProperty referenceModel)
        {
            SMMetaProperty resultingModel =
                CommonAccess.SmartModelFactory.CreateMetaPropertySmartModel(
                    referenceModel.UBIKID,
                    referenceModel.Namespace,
                    referenceModel.Name,
                    referenceModel.Description,
                    referenceModel.DataType,
                    referenceModel.ReadOnly);
            // MultiLanguage is not a factory parameter, so it is copied separately;
            // MergeDependencies may later overwrite it along with DataType and ReadOnly.
            resultingModel.MultiLanguage = referenceModel.MultiLanguage;
            return resultingModel;
        }

        protected override void MergeDependencies(SMMetaProperty resultingModel, SmartModelMerger merger, SMMetaProperty majorModel, SMMetaProperty minorModel, MergeArguments mergeArgs, bool forceAddMajor, bool forceAddMinor)
        {
            SMObject minorSelectiveList = null;
            SMObject majorSelectiveList = null;
            SMObject majorUnitItem = null;
            SMObject minorUnitItem = null;

            if (majorModel != null)
            {
                majorSelectiveList = majorModel.SelectiveList;
                majorUnitItem = majorModel.UnitItem;
            }

            if (minorModel != null)
            {
                minorSelectiveList = minorModel.SelectiveList;
                minorUnitItem = minorModel.UnitItem;
            }

            // When only the major model exists, or MAJOR_ONLY is set with both present, all ten
            // detail fields come from major, including null or default values. The next branch
            // mirrors this for minor.
            if (majorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MAJOR_ONLY || minorModel == null))
            {
                resultingModel.ReferenceName = majorModel.ReferenceName;
                resultingModel.ReferenceUID = majorModel.ReferenceUID;
                resultingModel.FormatString = majorModel.FormatString;
                resultingModel.Category = majorModel.Category;
                resultingModel.StringLen = majorModel.StringLen;
                resultingModel.ReadOnly = majorModel.ReadOnly;
                resultingModel.DataType = majorModel.DataType;
                resultingModel.MultiLanguage = majorModel.MultiLanguage;
                resultingModel.OrderID = majorModel.OrderID;
                resultingModel.IndexCount = majorModel.IndexCount;
            }
            else if (minorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MINOR_ONLY || majorModel == null))
            {
                resultingModel.ReferenceName = minorModel.ReferenceName;
                resultingModel.ReferenceUID = minorModel.ReferenceUID;
                resultingModel.FormatString = minorModel.FormatString;
                resultingModel.Category = minorModel.Category;
                resultingModel.StringLen = minorModel.StringLen;
                resultingModel.ReadOnly = minorModel.ReadOnly;
                resultingModel.DataType = minorModel.DataType;
                resultingModel.MultiLanguage = minorModel.MultiLanguage;
                resultingModel.OrderID = minorModel.OrderID;
                resultingModel.IndexCount = minorModel.IndexCount;
            }
            else
            {
                // Reached with both models present in a preferring mode, or with both models null.
                // Each field takes the preferred side and falls back to the other only where the
                // preferred value is null. The trailing ?? 0 and ?? false supply plain values when
                // neither side yields one, as when both models are null. Any other mode with both
                // present keeps the values from CreateResultingModel.
                if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MAJOR)
                {
                    resultingModel.ReferenceName = majorModel?.ReferenceName ?? minorModel?.ReferenceName;
                    resultingModel.ReferenceUID = majorModel?.ReferenceUID ?? minorModel?.ReferenceUID;
                    resultingModel.FormatString = majorModel?.FormatString ?? minorModel?.FormatString;
                    resultingModel.Category = majorModel?.Category ?? minorModel?.Category;
                    resultingModel.StringLen = majorModel?.StringLen ?? minorModel?.StringLen ?? 0;
                    resultingModel.ReadOnly = majorModel?.ReadOnly ?? minorModel?.ReadOnly ?? false;
                    resultingModel.DataType = majorModel?.DataType ?? minorModel?.DataType;
                    resultingModel.MultiLanguage = majorModel?.MultiLanguage ?? minorModel?.MultiLanguage ?? false;
                    resultingModel.OrderID = majorModel?.OrderID ?? minorModel?.OrderID ?? 0;
                    resultingModel.IndexCount = majorModel?.IndexCount ?? minorModel?.IndexCount ?? 0;
                }
                else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MINOR)
                {
                    resultingModel.ReferenceName = minorModel?.ReferenceName ?? majorModel?.ReferenceName;
                    resultingModel.ReferenceUID = minorModel?.ReferenceUID ?? majorModel?.ReferenceUID;
                    resultingModel.FormatString = minorModel?.FormatString ?? majorModel?.FormatString;
                    resultingModel.Category = minorModel?.Category ?? majorModel?.Category;
                    resultingModel.StringLen = minorModel?.StringLen ?? majorModel?.StringLen ?? 0;
                    resultingModel.ReadOnly = minorModel?.ReadOnly ?? majorModel?.ReadOnly ?? false;
                    resultingModel.DataType = minorModel?.DataType ?? majorModel?.DataType;
                    resultingModel.MultiLanguage = minorModel?.MultiLanguage ?? majorModel?.MultiLanguage ?? false;
                    resultingModel.OrderID = minorModel?.OrderID ?? majorModel?.OrderID ?? 0;
                    resultingModel.IndexCount = minorModel?.IndexCount ?? majorModel?.IndexCount ?? 0;
                }
            }

            // The condition holds whenever at least one side has a unit item. With both null,
            // UnitItem is not touched.
            if (majorUnitItem == null && minorUnitItem != null || majorUnitItem != null)
            {
                SMUnitItem unitItem = merger.MergeModelIfSameIdentifier(majorUnitItem, minorUnitItem, mergeArgs, forceAddMinor, forceAddMajor)
                    as SMUnitItem;
                resultingModel.UnitItem = unitItem;
            }
            // The same rule applies to the selective list. The as cast turns a merged object that
            // is not an SMSelectiveList into null.
            if (minorSelectiveList == null && majorSelectiveList != null || minorSelectiveList != null)
            {
                SMSelectiveList selectiveList = merger.MergeModelIfSameIdentifier(majorSelectiveList, minorSelectiveList, mergeArgs, forceAddMinor, forceAddMajor)
                    as SMSelectiveList;
                resultingModel.SelectiveList = selectiveList;
            }
        }
    }
}
