/*
 * Merges two versions of a scoped query item. CreateResultingModel copies the reference model's
 * SMObject, QueryScope, naming fields, OrderID, ACMStatus and Priority into a new item.
 * MergeDependencies then replaces SMObject and QueryScope with merged versions when either side
 * has one, and picks OrderID, ACMStatus and Priority from one side according to DetailsMergeMode.
 * Name, Namespace and Description are only ever taken from the reference model.
 */
using CYVIVEX.SmartModelling.Common.Models.ACM;
using CYVIVEX.SmartModelling.Common.Models.Enum;

namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
    public class ScopedQueryItemMerger : SpecialTypeMerger<SMScopedQueryItem>
    {
        protected override SMScopedQueryItem CreateResultingModel(SMScopedQueryItem referenceModel)
        {
            SMScopedQueryItem resultingModel = CommonAccess.SmartModelFactory.CreateScopedQueryItemSmartModel(referenceModel.SMObject, null);
            resultingModel.QueryScope = referenceModel.QueryScope;

            //Everything else should be considered as a detail

            resultingModel.Name = referenceModel.Name;
            // Copying these detail fields keeps the result complete for any field
            // MergeDependencies does not touch, as is the case for Name, Namespace and
            // Description.
            resultingModel.Namespace = referenceModel.Namespace;
            resultingModel.Description = referenceModel.Description;
            resultingModel.OrderID = referenceModel.OrderID;
            resultingModel.ACMStatus = referenceModel.ACMStatus;
            resultingModel.Priority = referenceModel.Priority;
  
            return resultingModel;
        }

        #region Merge
        protected override void MergeDependencies(SMScopedQueryItem resultingModel, SmartModelMerger merger, SMScopedQueryItem majorModel, SMScopedQueryItem minorModel, MergeArguments mergeArgs, bool forceAddMajor, bool forceAddMinor)
        {

            Models.SMObject majorSMObject = null; Models.SMObject minorSMObject = null; 
            Models.ACM.SMScopedQuery majorScopedQuery = null; Models.ACM.SMScopedQuery minorScopedQuery = null;

            if (minorModel != null) { minorSMObject = minorModel.SMObject; minorScopedQuery = minorModel.QueryScope;  }
            if (majorModel != null) { majorSMObject = majorModel.SMObject; majorScopedQuery = majorModel.QueryScope; }

            // Both references are merged with the force flags fixed to true rather than the
            // caller's flags.
            if (majorSMObject != null || minorSMObject != null)
            {
                Models.SMObject mergedQueryItem = merger.MergeModelIfSameIdentifier(majorSMObject, minorSMObject, mergeArgs, true, true);              
                // The merger returns an SMObject, so the cast to SMQueryItem throws
                // InvalidCastException if the merged object has another type. The same holds for
                // the SMScopedQuery cast below.
                resultingModel.SMObject = (Models.SMQueryItem)mergedQueryItem;
            }
            if (majorScopedQuery != null || minorScopedQuery!= null)
            {
                Models.SMObject mergedScopedQuery = merger.MergeModelIfSameIdentifier(majorScopedQuery, minorScopedQuery, mergeArgs, true, true);
                resultingModel.QueryScope = (Models.ACM.SMScopedQuery)mergedScopedQuery;
            }

            // merge detail fields (status, priority, etc.
            // full or partial result merge
            if (majorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MAJOR_ONLY || minorModel == null))
            {
                // When this item is merged as part of ScopedQueryMerger, the OrderID chosen here
                // is later replaced by the renumbering there.
                resultingModel.OrderID = majorModel.OrderID;
                resultingModel.ACMStatus = majorModel.ACMStatus;
                resultingModel.Priority = majorModel.Priority;
            }
            else if (minorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MINOR_ONLY || majorModel == null))
            {
                resultingModel.OrderID = minorModel.OrderID;
                resultingModel.ACMStatus = minorModel.ACMStatus;
                resultingModel.Priority = minorModel.Priority;
            }
            else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MAJOR)
            {
                // The first two branches already catch the case where exactly one side is null.
                // The -1 fallbacks and the HIDDEN status here therefore apply only when both
                // models are null; with both present, the major model's values win.
                resultingModel.OrderID = majorModel != null ? majorModel.OrderID :( minorModel != null ? minorModel.OrderID : -1);
                resultingModel.ACMStatus = majorModel?.ACMStatus ?? minorModel?.ACMStatus ?? new SMACMStatus("HIDDEN", -1);
                resultingModel.Priority = majorModel != null ? majorModel.Priority : (minorModel != null ? minorModel.Priority : -1);
            }
            else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MINOR)
            {
                // This mirrors the branch above: with both models present, the minor model's
                // OrderID, ACMStatus and Priority are used.
                resultingModel.OrderID = minorModel != null ? minorModel.OrderID : (majorModel != null ? majorModel.OrderID : -1);
                resultingModel.ACMStatus = minorModel?.ACMStatus ?? majorModel?.ACMStatus ?? new SMACMStatus("HIDDEN", -1);
                resultingModel.Priority = minorModel != null ? minorModel.Priority : (majorModel != null ? majorModel.Priority : -1);
            }        
        }
        #endregion
    }
}
