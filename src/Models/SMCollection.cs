/*
 * Keeps ISMObject models in a collection that treats soft-equal models as one entry. Three maps
 * move together: Models maps each ModelId to its model, SoftEqualsMap is an inverted index from
 * each soft-equals key to the models carrying it, and KeysMap records which keys each ModelId was
 * indexed under. Add looks for a stored equivalent, by soft equality or by ModelId alone, and
 * swaps it out. InternalAdd and InternalRemove update all three maps together. The map properties
 * and most methods lock on the instance, and that lock is reentrant, so locked methods can call
 * each other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace CYVIVEX.SmartModelling.Common.Models
{
    [Serializable]
    [CollectionDataContract(ItemName = "SmartModel")]
    public class SMCollection<T> : ICollection<T> where T : ISMObject
    {
        public SMCollection()
            : this(true, true)
        {
        }

        /// <summary>
        /// With lazyInit true the maps stay null until a property getter first creates them;
        /// otherwise they are built now. useSoftEqualsOnAddOrRemove chooses whether Add and Remove
        /// match stored entries by soft equality or by ModelId only.
        /// </summary>
        public SMCollection(bool lazyInit, bool useSoftEqualsOnAddOrRemove)
        {
            if (lazyInit)
            {
                _models = null;
                _keysMap = null;
                _softEqualsMap = null;
            }
            else
            {
                _models = new Dictionary<Guid, T>();
                _keysMap = new Dictionary<Guid, HashSet<object>>();
                _softEqualsMap = new Dictionary<object, HashSet<T>>();
            }

            UseSoftEqualsOnAddOrRemove = useSoftEqualsOnAddOrRemove;
        }

        /// <summary>
        /// Items pass through Add one by one, so nulls are skipped and a later item replaces an
        /// earlier one it matches. The result can therefore hold fewer items than the input.
        /// </summary>
        public SMCollection(IEnumerable<T> enumerable, bool useSoftEqualsOnAddOrRemove = true)
            : this(false, useSoftEqualsOnAddOrRemove)
        {
            AddAll(enumerable);
        }

        #region Internal data
        private Dictionary<Guid, T> _models;
        /// <summary>
        /// The getter creates the map when it is null, which covers both lazy construction and
        /// deserialized data that lacks this member.
        /// </summary>
        [DataMember]
        protected Dictionary<Guid, T> Models
        {
            get
            {
                lock (this)
                {
                    return _models ?? (_models = new Dictionary<Guid, T>());
                }
            }
            set
            {
                lock (this) { _models = value; }
            }
        }

        /// <summary>
        /// Builds the new collection while holding the lock, so no add or remove can interleave.
        /// The models themselves are shared with the copy, and Add rebuilds its indexes.
        /// </summary>
        public SMCollection<T> ThreadsafeCopy()
        {
            lock (this)
            {
                return new SMCollection<T>(this, UseSoftEqualsOnAddOrRemove);
            }
        }

        private Dictionary<Guid, HashSet<object>> _keysMap;
        /// <summary>
        /// Records, per ModelId, the keys used when the model was indexed. Removal can then clean
        /// exactly those buckets, even if the model's keys have changed since.
        /// </summary>
        [DataMember]
        protected Dictionary<Guid, HashSet<object>> KeysMap
        {
            get
            {
                lock (this)
                {
                    return _keysMap ?? (_keysMap = new Dictionary<Guid, HashSet<object>>());
                }
            }
            set
            {
                lock (this) { _keysMap = value; }
            }
        }

        private Dictionary<object, HashSet<T>> _softEqualsMap;
        /// <summary>
        /// Maps each key to the set of models carrying it; InternalRemove drops a bucket once it
        /// becomes empty.
        /// </summary>
        [DataMember]
        protected Dictionary<object, HashSet<T>> SoftEqualsMap
        {
            get
            {
                lock (this)
                {
                    return _softEqualsMap ?? (_softEqualsMap = new Dictionary<object, HashSet<T>>());
                }
            }
            set
            {
                lock (this) { _softEqualsMap = value; }
            }
        }
        #endregion

        public bool UseSoftEqualsOnAddOrRemove { get; set; }

        public int Count
        {
            get
            {
                return Models.Count;
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// All non-null keys act as essential keys and must all match. No keys, only nulls or a
        /// null array return default(T). Among several hits, the one returned is whichever the
        /// HashSet yields first, in no defined order.
        /// </summary>
        public T FindFirstSoftEquivalent(params object[] essentialKeys)
        {
            if (essentialKeys != null)
            {
                var keys = new List<object>(essentialKeys);
                keys.RemoveAll(k => k == null);
                var models = FindBySoftEqualKeys(keys);
                if (models != null)
                {
                    return models.FirstOrDefault();
                }
            }
            return default(T);
        }

        /// <summary>
        /// Same lookup as FindFirstSoftEquivalent, but it returns every hit. The hits go through
        /// Add into a soft-matching collection, so hits that are soft-equal to each other end up as
        /// one entry.
        /// </summary>
        public SMCollection<T> Find(params object[] essentialKeys)
        {
            var result = new SMCollection<T>();

            if (essentialKeys != null)
            {
                var keys = new List<object>(essentialKeys);
                keys.RemoveAll(k => k == null);
                var models = FindBySoftEqualKeys(keys);
                if (models != null)
                {
                    result.AddAll(models);
                }
            }
            return result;
        }

        /// <summary>
        /// Null keys are not filtered here. With essentialKeys null nothing is searched, even if
        /// optimistic keys are given.
        /// </summary>
        public SMCollection<T> Find(List<object> essentialKeys, List<object> optimisticKeys = null, List<object> niceToHaveKeys = null)
        {
            var result = new SMCollection<T>();

            if (essentialKeys != null)
            {
                var models = FindBySoftEqualKeys(essentialKeys, optimisticKeys, niceToHaveKeys);
                if (models != null)
                {
                    result.AddAll(models);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the index's string keys that contain criterion, ignoring case. For example,
        /// "ord" matches both "Order" and "RECORD".
        /// </summary>
        public List<object> GetStringKeys(string criterion)
        {
            var stringKeys = SoftEqualsMap.Keys.OfType<string>();
            var stringKeysFiltered = stringKeys.Where(k => k.ToLowerInvariant().Contains(criterion.ToLowerInvariant()));
            return new List<object>(stringKeysFiltered);
        }

        /// <summary>
        /// A stored model with the same ModelId wins outright. Otherwise the index narrows the
        /// search to candidates and each one is confirmed with SoftEquals, so key matches alone
        /// never decide. Nice-to-have keys are not used. Returns default(T) for a null model or no
        /// match.
        /// </summary>
        public T FindSoftEquivalent(T model)
        {
            lock (this)
            {
                if (model != null)
                {
                    if (Models.ContainsKey(model.ModelId))
                    {
                        return Models[model.ModelId];
                    }

                    var keysEssential = GetEssentialSoftEqualsKeys(model);
                    var keysOptimistic = GetOptimisticSoftEqualsKeys(model);

                    var models = FindBySoftEqualKeys(keysEssential, keysOptimistic);

                    if (models != null)
                    {
                        foreach (var m in models)
                        {
                            if (m.SoftEquals(model))
                            {
                                return m;
                            }
                        }
                    }
                }
                return default(T);
            }
        }

        /// <summary>
        /// Optimistic keys are tried first. The models of every optimistic key are united, and if
        /// any were found they become the candidates and the essential keys are skipped. Otherwise
        /// the essential keys are intersected, and a key without models or an empty intersection
        /// returns null at once. Nice-to-have models are then added to the result. Example: A is
        /// indexed under "x" and "y", B under "x". Essential ["x","y"] gives {A}, essential
        /// ["x","z"] gives null, and optimistic ["y"] gives {A} whatever the essential keys say.
        /// </summary>
        protected HashSet<T> FindBySoftEqualKeys(List<object> essential, List<object> optimistic = null, List<object> niceToHave = null)
        {
            lock (this)
            {
                HashSet<T> result = null;
                HashSet<T> candidates = null;
                HashSet<T> optimisticResult = null;
                HashSet<T> niceToHaveResult = null;
                // find optimistically
                if (optimistic != null)
                {
                    foreach (var k in optimistic)
                    {
                        ISet<T> modelsForOptimisticKey = null;
                        if (SoftEqualsMap.ContainsKey(k))
                        {
                            modelsForOptimisticKey = SoftEqualsMap[k];
                        }

                        if (modelsForOptimisticKey != null && modelsForOptimisticKey.Count > 0)
                        {
                            if (optimisticResult == null)
                            {
                                optimisticResult = new HashSet<T>(modelsForOptimisticKey);
                            }
                            else
                            {
                                optimisticResult.UnionWith(modelsForOptimisticKey);
                            }
                        }

                    }
                    if (optimisticResult != null && optimisticResult.Count > 0)
                    {
                        candidates = optimisticResult;
                    }
                }
                // find essentially
                if (candidates == null && essential != null)
                {
                    // An empty essential list leaves candidates null, which ends as an empty
                    // result rather than null.
                    foreach (var k in essential)
                    {
                        ISet<T> modelsForEssentialKey = null;
                        if (SoftEqualsMap.ContainsKey(k))
                        {
                            modelsForEssentialKey = SoftEqualsMap[k];
                        }

                        if (modelsForEssentialKey != null && modelsForEssentialKey.Count > 0)
                        {
                            if (candidates == null)
                            {
                                // Buckets are copied before narrowing, so IntersectWith never
                                // changes the index itself.
                                candidates = new HashSet<T>(modelsForEssentialKey);
                            }
                            else
                            {
                                candidates.IntersectWith(modelsForEssentialKey);
                                if (candidates.Count == 0) return null;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                }

                // make all candidates essential hits to be no optimistic candidates
                result = candidates ?? new HashSet<T>();

                // potentially add nice to haveifs
                if (niceToHave != null)
                {
                    foreach (var k in niceToHave)
                    {
                        ISet<T> modelsForNiceToHaveKey = null;
                        if (SoftEqualsMap.ContainsKey(k))
                        {
                            modelsForNiceToHaveKey = SoftEqualsMap[k];
                        }

                        if (modelsForNiceToHaveKey != null && modelsForNiceToHaveKey.Count > 0)
                        {
                            if (niceToHaveResult == null)
                            {
                                niceToHaveResult = new HashSet<T>(modelsForNiceToHaveKey);
                            }
                            else
                            {
                                niceToHaveResult.UnionWith(modelsForNiceToHaveKey);
                            }
                        }
                    }
                    if (niceToHaveResult != null)
                    {
                        // The result is always a fresh set, either a copy or a new empty one, so
                        // this union leaves the index untouched.
                        result.UnionWith(niceToHaveResult);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Unlike Add, a null item throws here. An equivalent stored as the same reference is left
        /// alone. A different equivalent is removed first and the new item takes its place, so a
        /// fresh copy with the same ModelId replaces the stored one. In both modes a stored model
        /// with the same ModelId is found first. Removing it before adding matters because
        /// InternalAdd adds to dictionaries that throw on a duplicate ModelId.
        /// </summary>
        protected virtual void AddOrReplaceIfNecessary(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException();
            }

            lock (this)
            {
                T similarOrIdenticalModel;
                if (UseSoftEqualsOnAddOrRemove)
                {
                    similarOrIdenticalModel = FindSoftEquivalent(item);
                }
                else
                {
                    Models.TryGetValue(item.ModelId, out similarOrIdenticalModel);
                }
                // need to replace existing?
                if (similarOrIdenticalModel != null)
                {
                    if (!ReferenceEquals(similarOrIdenticalModel, item))
                    {
                        InternalRemove(similarOrIdenticalModel);
                        InternalAdd(item);
                    }
                }
                else
                {
                    InternalAdd(item);
                }
            }
        }

        /// <summary>
        /// Null items are ignored silently rather than throwing.
        /// </summary>
        public virtual void Add(T item)
        {
            if (item == null)
            {
                return;
            }
            AddOrReplaceIfNecessary(item);
        }

        /// <summary>
        /// Indexes the item under the union of its essential, optimistic and nice-to-have keys,
        /// each key once. No model with the same ModelId may be stored already, because KeysMap.Add
        /// and Models.Add throw ArgumentException on a duplicate.
        /// </summary>
        protected virtual void InternalAdd(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException();
            }

            lock (this)
            {
                var keysEssential = GetEssentialSoftEqualsKeys(item);
                var keysOptimistic = GetOptimisticSoftEqualsKeys(item);
                var keysNiceToHave = GetNiceToHaveSoftEqualsKeys(item);

                IEnumerable<object> allKeys = keysEssential.Union(keysOptimistic).Union(keysNiceToHave);
                foreach (var key in allKeys)
                {
                    HashSet<T> modelsWithSameKey = null;
                    if (SoftEqualsMap.ContainsKey(key))
                    {
                        modelsWithSameKey = SoftEqualsMap[key];
                    }
                    else
                    {
                        modelsWithSameKey = new HashSet<T>();
                        SoftEqualsMap.Add(key, modelsWithSameKey);
                    }

                    // HashSet.Add keeps an element that is already present and equal, so the old
                    // entry is removed first to make the bucket hold this exact reference.
                    if (modelsWithSameKey.Contains(item))
                    {
                        modelsWithSameKey.Remove(item);
                    }

                    modelsWithSameKey.Add(item);
                }
                KeysMap.Add(item.ModelId, new HashSet<object>(allKeys));
                Models.Add(item.ModelId, item);
            }
        }

        /// <summary>
        /// Each item goes through Add, so nulls are skipped and soft-equal items replace one
        /// another.
        /// </summary>
        public virtual void AddAll<TT>(IEnumerable<TT> items)
            where TT : T
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        /// <summary>
        /// The predicate runs on a snapshot outside the lock, so it may change this collection
        /// without breaking the loop. Returns the first match in the dictionary's enumeration
        /// order, or default(T).
        /// </summary>
        public T Find(Predicate<T> predicate)
        {
            T[] models;
            lock (this)
            {
                models = Models.Values.ToArray();
            }
            foreach (var model in models)
            {
                if (predicate(model))
                {
                    return model;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Predicates are awaited one at a time on a snapshot, because a C# lock cannot be held
        /// across an await. Matches go through Add, so soft-equal matches merge into one entry.
        /// </summary>
        public async Task<SMCollection<T>> FindAllAsync(Func<T, Task<bool>> asyncPredicate)
        {
            T[] items;

            var result = new SMCollection<T>();
            lock (this)
            {
                items = Models.Values.ToArray();
            }
            foreach (var model in items)
            {
                if (await asyncPredicate(model))
                {
                    result.Add(model);
                }
            }
            return result;
        }

        /// <summary>
        /// Each match is cast to Y through object, so every match must actually be a Y or the cast
        /// throws InvalidCastException. The result is a plain list, so soft-equal matches are not
        /// merged.
        /// </summary>
        public List<Y> FindAll<Y>(Predicate<T> predicate)
        {
            var result = new List<Y>();
            T[] models;
            lock (this)
            {
                models = Models.Values.ToArray();
            }
            foreach (var model in models)
            {
                if (predicate(model))
                {
                    result.Add((Y)(object)model);
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike FindAll&lt;Y&gt;, matches are added through Add, so soft-equal matches merge into
        /// one entry.
        /// </summary>
        public SMCollection<T> FindAll(Predicate<T> predicate)
        {
            var result = new SMCollection<T>();
            T[] models;
            lock (this)
            {
                models = Models.Values.ToArray();
            }
            foreach (var model in models)
            {
                if (predicate(model))
                {
                    result.Add(model);
                }
            }
            return result;
        }

        public virtual void Clear()
        {
            lock (this)
            {
                Models.Clear();
                KeysMap.Clear();
                SoftEqualsMap.Clear();
            }
        }

        /// <summary>
        /// Always uses soft matching, whatever UseSoftEqualsOnAddOrRemove says. It can therefore
        /// return true for an item whose ModelId is not stored.
        /// </summary>
        public bool Contains(T item)
        {
            if (item == null)
            {
                return false;
            }

            return FindSoftEquivalent(item) != null;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            Models.Values.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Only SMObject items provide keys. Other ISMObject items get empty lists, are indexed
        /// under no key, and can be found only by ModelId. A null list from the model also becomes
        /// an empty list.
        /// </summary>
        protected List<object> GetNiceToHaveSoftEqualsKeys(T item)
        {
            List<object> niceToHaveSoftEqualsKeys = null;

            if (item is SMObject)
            {
                var smObject = (SMObject)(object)item;
                niceToHaveSoftEqualsKeys = smObject.GetNiceToHaveSoftEqualsKeys();
            }

            return niceToHaveSoftEqualsKeys ?? new List<object>();
        }

        protected List<object> GetOptimisticSoftEqualsKeys(T item)
        {
            List<object> optimisticSoftEqualsKeys = null;

            if (item is SMObject)
            {
                var smObject = (SMObject)(object)item;
                optimisticSoftEqualsKeys = smObject.GetOptimisticSoftEqualsKeys();
            }

            return optimisticSoftEqualsKeys ?? new List<object>();
        }

        protected List<object> GetEssentialSoftEqualsKeys(T item)
        {
            List<object> essentialSoftEqualsKeys = null;

            if (item is SMObject)
            {
                var smObject = (SMObject)(object)item;
                essentialSoftEqualsKeys = smObject.GetEssentialSoftEqualsKeys();
            }

            return essentialSoftEqualsKeys ?? new List<object>();
        }

        /// <summary>
        /// Finds the stored model to drop by soft equality or by ModelId, as configured. Returns
        /// true only if a model was actually removed.
        /// </summary>
        public virtual bool Remove(T item)
        {
            lock (this)
            {
                T modelToBeRemoved;
                if (UseSoftEqualsOnAddOrRemove)
                {
                    modelToBeRemoved = FindSoftEquivalent(item);
                }
                else
                {
                    Models.TryGetValue(item.ModelId, out modelToBeRemoved);
                }

                return InternalRemove(modelToBeRemoved);
            }
        }

        /// <summary>
        /// Uses the keys recorded in KeysMap at add time rather than recomputing them. Each bucket
        /// left empty is dropped, so lookups and GetStringKeys never see dead keys. The return
        /// value tells whether the ModelId was in Models.
        /// </summary>
        protected virtual bool InternalRemove(T existing)
        {
            lock (this)
            {
                if (existing != null)
                {
                    if (KeysMap.ContainsKey(existing.ModelId))
                    {
                        object[] keys = KeysMap[existing.ModelId].ToArray();
                        foreach (var key in keys)
                        {
                            if (SoftEqualsMap.ContainsKey(key))
                            {
                                var modelsForKey = SoftEqualsMap[key];
                                if (modelsForKey.Contains(existing))
                                {
                                    modelsForKey.Remove(existing);
                                }
                                if (modelsForKey.Count == 0)
                                {
                                    SoftEqualsMap.Remove(key);
                                }
                            }
                        }
                        KeysMap.Remove(existing.ModelId);
                    }
                    return Models.Remove(existing.ModelId);
                }
            }
            return false;
        }

        /// <summary>
        /// A null argument counts as contained. Each item is checked with Contains, so a soft-equal
        /// match is enough.
        /// </summary>
        public bool ContainsAll(SMCollection<T> others)
        {
            if (others != null)
            {
                foreach (var other in others)
                {
                    if (!Contains(other)) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true if at least one item was removed. The whole batch runs under one lock, so
        /// no other locked change interleaves.
        /// </summary>
        public virtual bool RemoveAll(IEnumerable<T> items)
        {
            bool result = false;
            lock (this)
            {
                foreach (var item in items)
                {
                    result |= Remove(item);
                }
            }
            return result;
        }

        /// <summary>
        /// A null predicate removes nothing. The models are snapshotted first, because removing
        /// entries while enumerating the dictionary would throw.
        /// </summary>
        public virtual bool RemoveAll(Predicate<T> filterPredicate)
        {
            bool result = false;
            if (filterPredicate != null)
            {
                lock (this)
                {
                    T[] models;
                    lock (this)
                    {
                        models = Models.Values.ToArray();
                    }
                    foreach (var m in models)
                    {
                        if (filterPredicate(m))
                        {
                            result |= Remove(m);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Enumerates the live dictionary with no lock or snapshot, so adding or removing during
        /// enumeration throws InvalidOperationException. ThreadsafeCopy gives a snapshot that can
        /// be iterated instead.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return Models.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Models.Values.GetEnumerator();
        }
    }
}
