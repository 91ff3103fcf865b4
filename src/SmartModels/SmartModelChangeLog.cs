/*
 * A collection of models that also records, for each model, the set of change markers applied to
 * it, keyed by ModelId, plus a set of models marked Removed. Every add path ends in Add(SMObject,
 * ISpecificChange), which merges a new entry into the record of an equal model and moves that
 * record to the newest model's id. An equal model is one with the same ModelId or, when enabled, a
 * soft-equal one. Removing a model drops its record; Clear empties the collection, every record
 * and the removed set.
 */
using System;
using System.Collections;

using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.SmartModels.Delta;
using System.Collections.Generic;

using SM = CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.SmartModels
{
    [Serializable]
    public class SmartModelChangeLog : SMCollection<SM.SMObject>
    {
        Dictionary<Guid, SmartModelChanges> changeMap = null;
        HashSet<SM.SMObject> removedModels = null;
        
        public SmartModelChangeLog(bool useSoftEqualsOnAddOrRemove = true)
            : base(false, useSoftEqualsOnAddOrRemove)
        {
            changeMap = new Dictionary<Guid, SmartModelChanges>();
            removedModels = new HashSet<SM.SMObject>();
        }

        public SmartModelChangeLog(SmartModelChangeLog log, bool useSoftEqualsOnAddOrRemove = true)
            : base(log, useSoftEqualsOnAddOrRemove)
        {
            changeMap = new Dictionary<Guid, SmartModelChanges>();
            removedModels = new HashSet<SMObject>();

            // Only models that have a change record in the source log get one here. Each record is
            // rebuilt with the same markers, and models marked Removed go back into the removed
            // set.
            foreach (Guid id in log.Models.Keys)
            {
                SMObject sm = log.Models[id];
                if (log.changeMap.ContainsKey(id))
                {
                    SmartModelChanges chm = log.changeMap[id];
                    
                    SmartModelChanges changesCopy = new SmartModelChanges(sm);

                    if(chm.SpecificChanges != null)
                    {
                        foreach (ISpecificChange change in chm.SpecificChanges)
                        {
                            changesCopy.AddSpecificChange(change);

                            if (change is Delta.Removed)
                            {
                                removedModels.Add(sm);
                            }
                        }
                    }
                    
                    changeMap.Add(id, changesCopy);
                }
            }
        }

        public SmartModelChanges GetChanges(SM.SMObject model)
        {
            var equivalent = this.FindSoftEquivalent(model);

            // The lookup goes through the model that FindSoftEquivalent returns, so a model that
            // is not itself stored can still reach the record of an equal one; no match gives
            // null.
            return (equivalent != null && changeMap.ContainsKey(equivalent.ModelId)) ? changeMap[equivalent.ModelId] : null;
        }

        public override void Add(SM.SMObject item)
        {
            // Base constructors run before this class's constructor body assigns changeMap, so an
            // Add that arrives while it is still null only stores the item. After that, plain adds
            // are recorded with the Unknown marker.
            if (changeMap == null)
            {
                base.Add(item);
            }
            else
            {
                this.Add(item, Unknown.Instance);
            }
        }

        protected override bool InternalRemove(SMObject item)
        {
            if (changeMap != null)
            {
                if (changeMap.ContainsKey(item.ModelId))
                {
                    changeMap.Remove(item.ModelId);
                }

                if (removedModels.Contains(item))
                {
                    removedModels.Remove(item);
                }
            }
            return base.InternalRemove(item);
        }

        public SMCollection<SMObject> RemovedModels
        {
            get
            {
                return new SMCollection<SMObject>(this.removedModels, true);
            }
        }

        public void Add(SmartModelChange change)
        {
            Add(change.Model, change.Change);
        }

        public void Add(SMObject model, ISpecificChange change)
        {
            if (model != null)
            {
                lock (this)
                {
                    SmartModelChanges chm = null;
                    // The old record is taken out before the new entry is stored under
                    // model.ModelId, so Dictionary.Add below never meets a duplicate key. Example:
                    // model A with id 1 holds Added, and a soft-equal B with id 2 logs
                    // PropertyValueSet. The record then leaves key 1, points to B, and holds both
                    // markers under key 2.
                    if (changeMap.ContainsKey(model.ModelId))
                    {
                        chm = changeMap[model.ModelId];
                        changeMap.Remove(model.ModelId);
                    }
                    else if (this.UseSoftEqualsOnAddOrRemove)
                    {
                        SMObject sm = this.FindSoftEquivalent(model);
                        if (sm != null)
                        {
                            if (changeMap.ContainsKey(sm.ModelId))
                            {
                                chm = changeMap[sm.ModelId];
                                changeMap.Remove(sm.ModelId);
                            }
                        }
                    }

                    base.Add(model);
                    
                    if (chm == null)
                    {
                        chm = new SmartModelChanges(model, change);
                    }
                    else
                    {
                        chm.Model = model;
                        chm.AddSpecificChange(change);
                }

                    changeMap.Add(model.ModelId, chm);
                    
                    // Only the Removed marker puts the model into the removed set; removing that
                    // model from the log takes it out again.
                    if (change is Removed)
                        removedModels.Add(model);
                }
            }
        }

        public void AddRange(IEnumerable<SmartModelChange> changes)
        {
            foreach (SmartModelChange change in changes)
            {
                Add(change.Model, change.Change);
            }
        }

        public void AddRange(SmartModelChangeLog changes)
        {
            AddAll(changes);
        }

        public void AddAll(SmartModelChangeLog changeLog)
        {
            // Each marker of each record in the other log is replayed through Add, so merging uses
            // the same id and soft-equality matching.
            foreach (Guid id in changeLog.changeMap.Keys)
            {
                SmartModelChanges changes = changeLog.changeMap[id];
                SMObject sm = changes.Model;

                foreach (ISpecificChange change in changes.SpecificChanges)
                {
                    Add(sm, change);
                }
            }
        }

        public override void Clear()
        {
            lock (this)
            {
                base.Clear();
                // Records are emptied before the map is cleared, so a record that GetChanges
                // returned earlier ends up with no model and no markers.
                foreach (SmartModelChanges chm in changeMap.Values)
                {
                    chm.Clear();
                }
                changeMap.Clear();
                removedModels.Clear();
            }
        }

    }
}
