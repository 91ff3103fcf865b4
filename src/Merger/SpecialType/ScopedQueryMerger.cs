/*
 * Merges two versions of a scoped query and renumbers its items. After merging Context, SMObject
 * and the item lists, MergeDependencies sorts a copy of the merged list with
 * SMScopedQueryItemComparer. It then gives the items consecutive OrderIDs starting from 0 in that
 * order and points each item's QueryScope at the result.
 */
using System;
using System.Collections.Generic;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Models.ACM;

namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
    public class ScopedQueryMerger : SpecialTypeMerger<SMScopedQuery>
    {
        protected override SMScopedQuery CreateResultingModel(SMScopedQuery referenceModel)
        {
            // Only SMObject is seeded here; Context and ScopedQueryItems are filled in by
            // MergeDependencies.
            SMScopedQuery resultingModel = CommonAccess.SmartModelFactory.CreateScopedQuerySmartModel(referenceModel.SMObject, null);

            return resultingModel;
        }

        #region Merge
        protected override void MergeDependencies(SMScopedQuery resultingModel, SmartModelMerger merger, SMScopedQuery majorModel, SMScopedQuery minorModel, MergeArguments mergeArgs, bool forceAddMajor, bool forceAddMinor)
        {
            // identify potential dependencies in major & minor models
            Models.SMObject majorSMObject = null; Models.SMObject minorSMObject = null;
            Models.SMCollection<Models.ACM.SMScopedQueryItem> minorScopedQueryItems = null; Models.SMCollection<Models.ACM.SMScopedQueryItem> majorScopedQueryItems = null;
            Models.SMContext majorContext = null;
            Models.SMContext minorContext = null;

            if (majorModel != null) { majorScopedQueryItems = majorModel.ScopedQueryItems; majorSMObject = majorModel.SMObject; majorContext = majorModel.Context; }
            if (minorModel != null) { minorScopedQueryItems = minorModel.ScopedQueryItems; minorSMObject = minorModel.SMObject; minorContext = minorModel.Context; }

            // Merge Dependencies
            resultingModel.Context = merger.MergeModelIfSameIdentifier<Models.SMContext>(majorContext, minorContext, mergeArgs, true, true);
            // The cast throws InvalidCastException if the merged object is not an SMQuery.
            resultingModel.SMObject = (Models.SMQuery)merger.MergeModelIfSameIdentifier(majorSMObject, minorSMObject, mergeArgs, true, true);
            Models.SMCollection<Models.ACM.SMScopedQueryItem> mergeResult = merger.MergeLists(majorScopedQueryItems, minorScopedQueryItems, mergeArgs, forceAddMinor, forceAddMajor);

            // Sorting a separate list leaves mergeResult in merge order. Both lists hold the same
            // item objects, so the OrderIDs set below also show up in mergeResult.
            List<Models.ACM.SMScopedQueryItem> sortedScopedQueryItems = new List<Models.ACM.SMScopedQueryItem>(mergeResult);

            sortedScopedQueryItems.Sort(new SMScopedQueryItemComparer());

            // Example: merged OrderIDs 5, none (Description b), 2 and none (Description a) sort as
            // a, b, 2, 5 and become 0, 1, 2 and 3.
            int order = 0;
            foreach(Models.ACM.SMScopedQueryItem item in sortedScopedQueryItems)
            {
                item.OrderID = order;
                item.QueryScope = resultingModel;
                order++;
            }

            resultingModel.ScopedQueryItems = mergeResult;

            sortedScopedQueryItems.Clear();
        }
        #endregion
    }
}
