/*
 * Merges two context models. Seven collections are combined pairwise with
 * SmartModelMerger.MergeLists, and ViewName is copied according to the details merge mode.
 * Connections, all scopes and root scopes are pointed at the new context after merging. Queries,
 * root objects and infrastructure objects are assigned as returned. A null major or minor model
 * contributes null collections for its side.
 */
namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
    using CYVIVEX.SmartModelling.Common.Models;
    using CYVIVEX.SmartModelling.Common.Models.ACM;

    public class ContextMerger : SpecialTypeMerger<SMContext>
    {
        protected override SMContext CreateResultingModel(SMContext referenceModel)
        {
            // Only identity fields are copied here; ViewName and every collection are set in
            // MergeDependencies.
            SMContext resultingModel = CommonAccess.SmartModelFactory.CreateContextSmartModel(referenceModel.UBIKID, referenceModel.Namespace, referenceModel.Name, referenceModel.Description);
            return resultingModel;
        }

        protected override void MergeDependencies(SMContext resultingModel, SmartModelMerger merger, SMContext majorModel, SMContext minorModel, MergeArguments mergeArgs, bool forceAddMajor, bool forceAddMinor)
        {
            SMCollection<SMScopedConnection> majorConnections = null;
            SMCollection<ISMContextScope> majorAllScopes = null;
            SMCollection<ISMContextScope> majorRootScopes = null;
            SMCollection<SMQuery> majorRootQueries = null;
            SMCollection<SMScopedInstance> majorRootObjects = null;
            SMCollection<SMQuery> majorInfraQueries = null;
            SMCollection<SMScopedInstance> majorInfraObjects = null;

            // Fields are read only from a model that exists; otherwise each local stays null and
            // is handed to MergeLists as an empty side.
            if (majorModel != null)
            {
                majorConnections = majorModel.AllConnections;
                majorAllScopes = majorModel.AllScopes;
                majorRootScopes = majorModel.RootScopes;
                majorRootQueries = majorModel.RootQueries;
                majorInfraQueries = majorModel.InfraQueries;
                majorRootObjects = majorModel.RootObjects;
                majorInfraObjects = majorModel.InfrastructureObjects;
            }

            SMCollection<SMScopedConnection> minorConnections = null;
            SMCollection<ISMContextScope> minorAllScopes = null;
            SMCollection<ISMContextScope> minorRootScopes = null;
            SMCollection<SMQuery> minorRootQueries = null;
            SMCollection<SMScopedInstance> minorRootObjects = null;
            SMCollection<SMQuery> minorInfraQueries = null;
            SMCollection<SMScopedInstance> minorInfraObjects = null;

            if (minorModel != null)
            {
                minorConnections = minorModel.AllConnections;
                minorAllScopes = minorModel.AllScopes;
                minorRootScopes = minorModel.RootScopes;
                minorRootQueries = minorModel.RootQueries;
                minorInfraQueries = minorModel.InfraQueries;
                minorRootObjects = minorModel.RootObjects;
                minorInfraObjects = minorModel.InfrastructureObjects;
            }

            SMCollection<SMScopedConnection> allConnections = merger.MergeLists(majorConnections, minorConnections, mergeArgs, forceAddMinor, forceAddMajor);

            // Each merged connection has Context set to the new model, so every connection in the
            // result refers to the merged context rather than to a source one.
            foreach (SMScopedConnection allConnection in allConnections)
            {
                allConnection.Context = resultingModel;
            }

            resultingModel.AllConnections = allConnections;

            // AllScopes and RootScopes are merged separately. A scope listed in both collections
            // has its Context set twice, to the same model.
            SMCollection<ISMContextScope> allScopes = merger.MergeLists(majorAllScopes, minorAllScopes, mergeArgs, forceAddMinor, forceAddMajor);

            foreach (ISMContextScope allScope in allScopes)
            {
                allScope.Context = resultingModel;
            }

            resultingModel.AllScopes = allScopes;

            SMCollection<ISMContextScope> rootScopes = merger.MergeLists(majorRootScopes, minorRootScopes, mergeArgs, forceAddMinor, forceAddMajor);

            foreach (ISMContextScope rootScope in rootScopes)
            {
                rootScope.Context = resultingModel;
            }

            resultingModel.RootScopes = rootScopes;

            // Queries, root objects and infrastructure objects have no context back-reference
            // assigned here; they are stored as MergeLists returns them.
            SMCollection<SMQuery> rootQueries = merger.MergeLists(majorRootQueries, minorRootQueries, mergeArgs, forceAddMinor, forceAddMajor);

            resultingModel.RootQueries = rootQueries;

            SMCollection<SMQuery> infraQueries = merger.MergeLists(majorInfraQueries, minorInfraQueries, mergeArgs, forceAddMinor, forceAddMajor);

            resultingModel.InfraQueries = infraQueries;

            SMCollection<SMScopedInstance> rootObjects = merger.MergeLists(majorRootObjects, minorRootObjects, mergeArgs, forceAddMinor, forceAddMajor);

            resultingModel.RootObjects = rootObjects;

            SMCollection<SMScopedInstance> infraObjects = merger.MergeLists(majorInfraObjects, minorInfraObjects, mergeArgs, forceAddMinor, forceAddMajor);

            resultingModel.InfrastructureObjects = infraObjects;

            // A single present side supplies ViewName as is. With both present, MAJOR_ONLY or
            // MINOR_ONLY picks that side. The MERGE_PREFERRING modes take the preferred side
            // unless its ViewName is null. Example: with both present, MERGE_PREFERRING_MINOR,
            // minor ViewName null and major "A", the result is "A". Any other mode, or both models
            // null, leaves ViewName unassigned.
            if (majorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MAJOR_ONLY || minorModel == null))
            {
                resultingModel.ViewName = majorModel.ViewName;
            }
            else if (minorModel != null && (mergeArgs.DetailsMergeMode == MergeMode.MINOR_ONLY || majorModel == null))
            {
                resultingModel.ViewName = minorModel.ViewName;
            }
            else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MAJOR)
            {
                resultingModel.ViewName = majorModel?.ViewName ?? minorModel?.ViewName;
            }
            else if (mergeArgs.DetailsMergeMode == MergeMode.MERGE_PREFERRING_MINOR)
            {
                resultingModel.ViewName = minorModel?.ViewName ?? majorModel?.ViewName;
            }
        }
    }
}
