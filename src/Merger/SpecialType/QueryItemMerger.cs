/*
 * Merges a query item from a major and a minor version, either of which may be null.
 * CreateResultingModel builds a new item from the reference model's fields and copies its query.
 * MergeDependencies then merges the owning query again through the SmartModelMerger it is given.
 * It also picks the operator, link, order ID and filter value by the details merge mode.
 */
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
    //-----------------------------------------------------------------------
    public class QueryItemMerger : 
        SpecialTypeMerger<SMQueryItem>
    {        
        //-------------------------------------------------------------------
        protected override SMQueryItem CreateResultingModel(SMQueryItem referenceModel)
        {
            // The link string becomes a bool that is true only when Link equals "AND" exactly, by
            // case-sensitive ordinal comparison. The last argument is passed as null.
            SMQueryItem queryItem = CommonAccess.SmartModelFactory
                .CreateQueryItemSmartModel(
                    referenceModel.UBIKID,
                    referenceModel.Namespace,
                    referenceModel.Name,
                    referenceModel.Description,
                    referenceModel.Operator,
                    referenceModel.Link == "AND",
                    referenceModel.FilterValue,
                    referenceModel.OrderID,
                    null);

            // MergeDependencies overwrites this query with its own merge result.
            queryItem.Query = referenceModel.Query;

            return queryItem;
        }

        //-------------------------------------------------------------------
        protected override void MergeDependencies(
            SMQueryItem resultingModel,
            SmartModelMerger merger,
            SMQueryItem majorModel,
            SMQueryItem minorModel,
            MergeArguments mergeArgs,
            bool forceAddMajor,
            bool forceAddMinor)
        {

            //---------------------------------------------------
            SMQuery queryMajor = null;
            SMQuery queryMinor = null;

            if (majorModel != null)
            {
                queryMajor = majorModel.Query;
            }

            if (minorModel != null)
            {
                queryMinor = minorModel.Query;
            }

            //---------------------------------------------------

            SMQuery queryResulting = null;

            // The merger is consulted only when at least one side has a query.
            if (queryMajor != null || queryMinor != null)
            {
                queryResulting = merger.MergeModelIfSameIdentifier(
                        queryMajor, queryMinor, mergeArgs, forceAddMinor, forceAddMajor);
            }

            // This assignment is unconditional, so when neither side has a query the result ends
            // with Query null, not the reference model's query.
            resultingModel.Query = queryResulting;
            
            //-------------------------------------------------------------

            if(majorModel != null &&
                (mergeArgs.DetailsMergeMode == MergeMode.MAJOR_ONLY ||
                minorModel == null))
            {
                // In both side-only branches the four detail fields move together from one side.
                resultingModel.Operator = majorModel.Operator;
                resultingModel.Link = majorModel.Link;
                resultingModel.OrderID = majorModel.OrderID;
                resultingModel.FilterValue = majorModel.FilterValue;
            }
            else if(minorModel != null &&
                (mergeArgs.DetailsMergeMode == MergeMode.MINOR_ONLY ||
                majorModel == null))
            {
                resultingModel.Operator = minorModel.Operator;
                resultingModel.Link = minorModel.Link;
                resultingModel.OrderID = minorModel.OrderID;
                resultingModel.FilterValue = minorModel.FilterValue;
            }
            else if(mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MAJOR)
            {
                resultingModel.Operator = majorModel?.Operator ?? minorModel?.Operator;
                resultingModel.Link = majorModel?.Link ?? minorModel?.Link;
                // The value -1 is used only when both models are null; a present side's OrderID is
                // taken as it is.
                resultingModel.OrderID = 
                    majorModel?.OrderID ?? minorModel?.OrderID ?? -1;
                resultingModel.FilterValue = 
                    majorModel?.FilterValue ?? minorModel?.FilterValue;
            }
            else if(mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MINOR)
            {
                resultingModel.Operator = minorModel?.Operator ?? majorModel?.Operator;
                resultingModel.Link = minorModel?.Link ?? majorModel?.Link;
                resultingModel.OrderID = 
                    minorModel?.OrderID ?? majorModel?.OrderID ?? -1;
                resultingModel.FilterValue = 
                    minorModel?.FilterValue ?? majorModel?.FilterValue;
            }

        }

    }
}
