/*
 * Declares merging of smart model situations: Merge combines a major and a minor situation into a
 * new one, while MergeChange and MergeChanges fold one or many changed models into a target
 * situation in place. All share flags for dropping deleted models or models found on only one
 * side, a shallow clone switch, an optional cancellation token and an optional predicate filter.
 * Clone copies a single model.
 */
using System;
using System.Threading;
using CYVIVEX.SmartModelling.Common.Merger;
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Interfaces
{
    public interface ISmartModelMerger
    {
        /// <summary>
        /// Details here default to merging that prefers major, while the change variants default to
        /// MAJOR_ONLY.
        /// </summary>
        Situation Merge(Situation major, Situation minor,
            bool removeDeleted = false,
            bool removeMinorOnlyModels = false,
            bool removeMajorOnlyModels = false,
            MergeMode detailsMergeMode = MergeMode.MERGE_PREFERRING_MAJOR,
            SMCollection<SMObject> toRemove = null,
            bool isShallowClone = false,
            CancellationToken? cancelToken = null,
            Predicate<SMObject> filterPredicate = null);

        void MergeChange(SMObject changedModel, Situation target,
            bool removeDeleted = false,
            bool removeMinorOnlyModels = false,
            bool removeMajorOnlyModels = false,
            bool isShallowClone = false,
            MergeMode detailsMergeMode = MergeMode.MAJOR_ONLY,
            CancellationToken? cancelToken = null,
            Predicate<SMObject> filterPredicate = null);

        void MergeChanges(SMCollection<SMObject> changedModels, Situation target,
            bool removeDeleted = false,
            bool removeMinorOnlyModels = false,
            bool removeMajorOnlyModels = false,
            bool isShallowClone = false,
            MergeMode detailsMergeMode = MergeMode.MAJOR_ONLY,
            CancellationToken? cancelToken = null,
            Predicate<SMObject> filterPredicate = null);

        SMObject Clone(SMObject model, bool removeDeleted = false, bool isShallowClone = false);
    }
}
