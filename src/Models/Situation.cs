/*
 * Holds every model object of a working set plus a collection of deleted objects. It exposes three
 * filtered views of AllModels. The ACM view takes scoped objects, applications and contexts, and
 * the content view takes instances, properties, queries, query items and relation instances. The
 * metadata view takes whatever is in neither of the other two. Clone merges this situation into a
 * new empty one through the shared merger.
 */
using System.Linq;
using System.Runtime.Serialization;
using CYVIVEX.SmartModelling.Common.Models.ACM;
using CYVIVEX.SmartModelling.Common.Merger;

namespace CYVIVEX.SmartModelling.Common.Models
{
    [DataContract(IsReference = true)]
    [KnownType(typeof(SMCollection<SMObject>))]
    public class Situation
    {
        #region Fields

        SMCollection<SMObject> _allModels = null;
        SMCollection<SMObject> _deleted = null;

        #endregion

        #region Properties

        [DataMember]
        public SMCollection<SMObject> AllModels { get { return _allModels ?? (_allModels = new SMCollection<SMObject>()); } internal set { _allModels = value; } }
        public SMCollection<SMObject> Deleted { get { return _deleted ?? (_deleted = new SMCollection<SMObject>()); } internal set { _deleted = value; } }

        /// <summary>
        /// Each read builds a new collection from a fresh filter over AllModels.
        /// </summary>
        public SMCollection<SMObject> MetaData { get { return new SMCollection<SMObject>(AllModels.Where(m => IsMetaDataModel(m)), true); } }
        protected bool IsMetaDataModel(SMObject model)
        {
            // Defined by exclusion, so an object is metadata exactly when neither of the other two
            // tests accepts it.
            return !IsACMModel(model) && !IsContentModel(model);
        }

        public SMCollection<SMObject> Content { get { return new SMCollection<SMObject>(AllModels.Where(m => IsContentModel(m)), true); } }
        protected bool IsContentModel(SMObject model)
        {
            return model is SMInstance || model is SMProperty || model is SMQuery || model is SMQueryItem || model is SMRelationInstance;
        }

        public SMCollection<SMObject> ACM { get { return new SMCollection<SMObject>(AllModels.Where(m => IsACMModel(m)), true); } }
        protected bool IsACMModel(SMObject model)
        {
            return model is IScopedObject || model is SMApplication || model is SMContext;
        }

        #endregion

        #region Methods

        public Situation Clone()
        {
            // Merges into a new empty Situation with MERGE_PREFERRING_MAJOR.
            return CommonAccess.SmartModelMerger.Merge(this, new Situation(), false, false, false, MergeMode.MERGE_PREFERRING_MAJOR);
        }

        internal void Clear()
        {
            // Empties both collections through their getters, which create them first if needed.
            AllModels.Clear();
            Deleted.Clear();
        }
        #endregion
    }
}
