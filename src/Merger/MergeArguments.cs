/*
 * Holds the inputs and options of a merge between a "major" and a "minor" collection of smart
 * models, together with two output collections. The constructor stores both source collections by
 * reference and creates fresh, empty result and removed collections, which are then reachable
 * through read-only properties. ChangeLog and UseMinorModelsIfPossible are not stored; they are
 * recomputed on every read from the runtime type of the major collection.
 * SameIdentifierSmartModelPredicator wraps one reference model so that its HasSameIdentifier
 * method can serve as a match test based on SoftEquals.
 */
using System;
using System.Threading;
using CYVIVEX.Kernel;
using CYVIVEX.Kernel.Service.Security;
using CYVIVEX.Kernel.LDA;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Models.Proxy;
using CYVIVEX.Kernel.Content.External;
using CYVIVEX.Kernel.Service;
using CYVIVEX.Kernel.Content;
using CYVIVEX.Kernel.Content.Service;
using CYVIVEX.Kernel.SearchEngine;


namespace CYVIVEX.SmartModelling.Common.Merger
{
    /// <summary>
    /// Arguments structure for merge operation
    /// </summary>
    public class MergeArguments
    {
        private bool removeDeletedModels = false;
        private bool removeMinorOnlyModels = false;
        private bool removeMajorOnlyModels = false;
        private bool isShallowClone = false;

        /// <summary>
        /// Both source collections are kept exactly as passed and are not checked for null, so
        /// AllMajorModels or AllMinorModels can be null.
        /// </summary>
        private SMCollection<SMObject> allMajorModels = null;
        private SMCollection<SMObject> allMinorModels = null;
        /// <summary>
        /// Neither field is taken from the caller; the constructor creates a new empty collection
        /// for each, so ResultingModels and RemovedModels never return null.
        /// </summary>
        private SMCollection<SMObject> resultingModels = null;
        private SMCollection<SMObject> removedModels = null;
        /// <summary>
        /// A null argument is replaced by an empty collection in the constructor, so ToRemoveExtra
        /// never returns null.
        /// </summary>
        private SMCollection<SMObject> toRemoveExtra= null;

        /// <summary>
        /// Matches the constructor's default, so omitting the mode and passing
        /// MERGE_PREFERRING_MAJOR give the same result.
        /// </summary>
        private MergeMode detailsMergeMode = MergeMode.MERGE_PREFERRING_MAJOR;

        /// <summary>
        /// Null means no token was supplied, so readers of CancellationToken must check HasValue
        /// before using it.
        /// </summary>
        private CancellationToken? cancelToken = null;
        /// <summary>
        /// May stay null when no filter is given, so readers must test it before invoking it.
        /// </summary>
        private Predicate<SMObject> filterPredicate = null;

        /// <summary>
        /// An arg structure from two lists
        /// </summary>
        /// <param name="allMajorModels"></param>
        /// <param name="allMinorModels"></param>
        /// <param name="removeDeleted"></param>
        /// <param name="removeMinorOnlyModels"></param>
        /// <param name="removeMajorOnlyModels"></param>
        /// <param name="toRemoveExtra"></param>
        /// <param name="isShallowClone"></param>
        /// <param name="cancelToken">The cancel token is optional and is used for cancelling a merge operation and throwing the OperationCanceledException.</param>
        /// <param name="filterPredicate"></param>
        public MergeArguments(SMCollection<SMObject> allMajorModels, SMCollection<SMObject> allMinorModels, bool removeDeleted = false, bool removeMinorOnlyModels = false, bool removeMajorOnlyModels = false, MergeMode detailsMergeMode = MergeMode.MERGE_PREFERRING_MAJOR, SMCollection<SMObject> toRemoveExtra = null, bool isShallowClone = false, CancellationToken? cancelToken = null, Predicate<SMObject> filterPredicate = null)
        {
            this.allMajorModels = allMajorModels;
            this.allMinorModels = allMinorModels;
            resultingModels = new SMCollection<SMObject>();
            removedModels = new SMCollection<SMObject>();
            removeDeletedModels = removeDeleted;
            this.removeMinorOnlyModels = removeMinorOnlyModels;
            this.removeMajorOnlyModels = removeMajorOnlyModels;
            this.toRemoveExtra = toRemoveExtra ?? new SMCollection<SMObject>();
            this.isShallowClone = isShallowClone;
            this.detailsMergeMode = detailsMergeMode;
            this.cancelToken = cancelToken;
            this.filterPredicate = filterPredicate;
        }
        
        public SMCollection<SMObject> AllMajorModels
        {
            get
            {
                return allMajorModels;
            }
        }

        public SMCollection<SMObject> AllMinorModels
        {
            get
            {
                return allMinorModels;
            }
        }

        public SMCollection<SMObject> ResultingModels
        {
            get
            {
                return resultingModels;
            }
        }

        public SMCollection<SMObject> RemovedModels
        {
            get
            {
                return removedModels;
            }
        }

        public SMCollection<SMObject> ToRemoveExtra
        {
            get
            {
                return toRemoveExtra;
            }
        }

        public bool RemoveDeleted
        {
            get
            {
                return removeDeletedModels;
            }
        }

        public bool RemoveMinorOnlyModels
        {
            get
            {
                return removeMinorOnlyModels;
            }
        }

        public bool RemoveMajorOnlyModels
        {
            get
            {
                return removeMajorOnlyModels;
            }
        }

        public MergeMode DetailsMergeMode
        {
            get
            {
                return detailsMergeMode;
            }
        }

        public CancellationToken? CancellationToken
        {
            get
            {
                return cancelToken;
            }
        }

        public Predicate<SMObject> FilterPredicate
        {
            get
            {
                return filterPredicate;
            }
        }

        /// <summary>
        /// Returns the major collection itself, cast rather than copied, when its runtime type is
        /// SmartModelChangeLog; any other type, or a null collection, gives null.
        /// </summary>
        public SmartModels.SmartModelChangeLog ChangeLog
        {
            get
            {
                if (AllMajorModels is SmartModels.SmartModelChangeLog)
                {
                    return (SmartModels.SmartModelChangeLog)AllMajorModels;
                }

                return null;
            }
        }

        /// <summary>
        /// True exactly when ChangeLog is non-null, and it follows any later change to what
        /// AllMajorModels returns because nothing is cached.
        /// </summary>
        public bool UseMinorModelsIfPossible
        {
            get
            {
                return ChangeLog != null;
            }
        }

        public bool IsShallowClone
        {
            get
            {
                return isShallowClone;
            }
        }
    }

    public class SameIdentifierSmartModelPredicator
    {
        private SMObject referenceModel = null;

        public SameIdentifierSmartModelPredicator(SMObject referenceModel)
        {
            this.referenceModel = referenceModel;
        }

        /// <summary>
        /// The generic constraint accepts any SMObject subtype, and the test is delegated to the
        /// reference model's SoftEquals. A null reference model makes this call throw a
        /// NullReferenceException.
        /// </summary>
        public bool HasSameIdentifier<T>(T model) where T : SMObject
        {
            return referenceModel.SoftEquals(model);
        }
    }
}
