/*
 * Merges a query from a major and a minor version. CreateResultingModel starts from the reference
 * model's identity and filter class. MergeDependencies merges the filter class again and merges
 * the query item and instance collections through the SmartModelMerger it is given. No scalar
 * field is chosen by merge mode here, so everything beyond the identity comes from these
 * dependency merges.
 */
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
    //-----------------------------------------------------------------------
    public class QueryMerger : SpecialTypeMerger<SMQuery>
    {
        //-------------------------------------------------------------------
        protected override SMQuery CreateResultingModel(SMQuery referenceModel)
        {
            // The reference filter class stays on the result when neither side has one.
            SMQuery query = CommonAccess.SmartModelFactory
                .CreateQuerySmartModel(
                    referenceModel.UBIKID,
                    referenceModel.Namespace,
                    referenceModel.Name,
                    referenceModel.Description,
                    referenceModel.FilterClass);

            return query;
        }

        //-------------------------------------------------------------------
        protected override void MergeDependencies(
            SMQuery resultingModel, 
            SmartModelMerger merger, 
            SMQuery majorModel, 
            SMQuery minorModel,
            MergeArguments mergeArgs, 
            bool forceAddMajor, 
            bool forceAddMinor)
        {
            // These hold each side's links and stay null when that side is absent.
            SMMetaClass filterClassMajor = null;
            SMCollection<SMQueryItem> queryItemsMajor = null;
            SMCollection<SMInstance> instancesMajor = null;

            SMMetaClass filterClassMinor = null;
            SMCollection<SMQueryItem> queryItemsMinor = null;
            SMCollection<SMInstance> instancesMinor = null;

            if (majorModel != null)
            {
                queryItemsMajor = majorModel.QueryItems;
                instancesMajor = majorModel.Instances;
                filterClassMajor = majorModel.FilterClass;
            }

            if (minorModel != null)
            {
                queryItemsMinor = minorModel.QueryItems;
                instancesMinor = minorModel.Instances;
                filterClassMinor = minorModel.FilterClass;
            }

            //-------------------------------------------------------

            if (filterClassMajor != null || filterClassMinor != null)
            {
                // The filter class is merged only when a side has one; otherwise the value from
                // CreateResultingModel remains.
                SMMetaClass mergedFilterClass = merger
                    .MergeModelIfSameIdentifier(
                        filterClassMajor,
                        filterClassMinor,
                        mergeArgs,
                        forceAddMinor,
                        forceAddMajor);

                resultingModel.FilterClass = mergedFilterClass;
            }

            //-------------------------------------------------------

            SMCollection<SMQueryItem> mergedQueryItemList = merger.MergeLists(
                queryItemsMajor,
                queryItemsMinor,
                mergeArgs,
                forceAddMinor,
                forceAddMajor);

            // The query item collections are merged even when both sides are null, and the result
            // replaces QueryItems.
            resultingModel.QueryItems = mergedQueryItemList;

            //-------------------------------------------------------
                        
            SMCollection<SMInstance> mergedInstanceList = merger.MergeLists(
                instancesMajor,
                instancesMinor,
                mergeArgs,
                forceAddMinor,
                forceAddMajor);

            // Instances are merged with the same flags and replace the collection in the same way.
            resultingModel.Instances = mergedInstanceList;
        }
    }
}
