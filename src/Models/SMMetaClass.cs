/*
 * Describes a model class: its own meta-property links, its relations to other meta classes, its
 * classifications, derivates and instances, and an optional parent, proxy and class code.
 * Inherited meta properties and relations are not stored. They are rebuilt on every access by
 * walking up the Parent chain and marking ShallowCopy results as IsInherited. Relations are ranked
 * by Distance, the number of Parent steps from a requested class up to a relation's target, and
 * GetOrCreateRelation creates a relation when none fits. Classification methods add or remove meta
 * properties by name under the property lock and report each change in a SmartModelChangeLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CYVIVEX.Kernel;
using CYVIVEX.Kernel.Content;
using CYVIVEX.Kernel.Content.Items;
using CYVIVEX.Kernel.Content.Logging;
using CYVIVEX.SmartModelling.Common.Models.ACM;
using CYVIVEX.SmartModelling.Common.Models.Code;
using CYVIVEX.SmartModelling.Common.SmartModels;
using CYVIVEX.SmartModelling.Common.SmartModels.Delta;
using CYVIVEX.SmartModelling.Common.SmartModels.Models.Proxy;

namespace CYVIVEX.SmartModelling.Common.Models
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class SMMetaClass : SMObject, IScopable
    {
        private SMCollection <SMMetaClass2MetaProperty> m_metaProperties = new SMCollection<SMMetaClass2MetaProperty>();
        private SMCollection<SMClassification> m_classifications = new SMCollection<SMClassification>();
        private SMCollection<SMMetaClass> m_derivates = new SMCollection<SMMetaClass>();
        private SMCollection<SMInstance> m_instances = new SMCollection<SMInstance>();
		private SMCollection<SMRelation> m_relations = new SMCollection<SMRelation>();

		private SMClassCode m_classCode; 
		
        /// <summary>
        /// Classifications and meta properties have separate locks. Each use recreates its lock
        /// object with ?? when the field is null, which happens after deserialization skips field
        /// initializers.
        /// </summary>
        private object m_classificationlock = new object();
        private object m_propertylock = new object();
		private SMMetaClass m_parent;

        public SMCollection<SMMetaClass2MetaProperty> AllMetaProperties()
        {
            // Own links come first and copies inherited from the parent chain follow. A new
            // collection is built on every call.
            var list = new SMCollection<SMMetaClass2MetaProperty>(MetaProperties, true);
            list.AddAll(InheritedMetaProperties);
            return list;
        }

        [DataMember]
        public SMCollection <SMMetaClass2MetaProperty> MetaProperties
        {
            // The getter locks on the property lock and lazily recreates the backing collection.
            // The setter takes no lock.
            get { lock (m_propertylock ?? (m_propertylock = new object())) return m_metaProperties ?? (m_metaProperties = new SMCollection<SMMetaClass2MetaProperty>()); }
            set { m_metaProperties = value; }
        }

        public SMCollection<SMMetaClass2MetaProperty> InheritedMetaProperties
        { 
            get
            {
                // Works recursively. The parent's own links are added first, then the parent's own
                // inherited list, each as a ShallowCopy with IsInherited set. Example: for C with
                // parent B and grandparent A, the list holds copies of B's links, then copies of
                // A's links taken through B.
                var list = new SMCollection<SMMetaClass2MetaProperty>();
                if (Parent != null)
                {
                    // Iterates over a List snapshot of the parent's collection instead of the live
                    // collection.
                    List<SMMetaClass2MetaProperty> parentProperties = new List<SMMetaClass2MetaProperty>(Parent.MetaProperties);
                    foreach (var p in parentProperties)
                    {
                        if (p != null)
                        {
                            var m2p = (SMMetaClass2MetaProperty)p.ShallowCopy();
                            if (m2p != null)
                            {
                                m2p.IsInherited = true;
                                list.Add(m2p);
                            }
                        }
                    }
                    parentProperties.Clear();

                    var inherited = new List<SMMetaClass2MetaProperty>(Parent.InheritedMetaProperties);
                    foreach (var p in inherited)
                    {
                        if (p != null)
                        {
                            var m2p = (SMMetaClass2MetaProperty)p.ShallowCopy();
                            if (m2p != null)
                            {
                                m2p.IsInherited = true;
                                list.Add(m2p);
                            }
                        }
                    }
                    inherited.Clear();
                }
                return list;
            }
        }

		public List<SMRelation> SortedCompatibleRelations(SMMetaClass target = null)
		{
			// With a target, only relations (own and inherited) whose right target is the target
			// or one of its ancestors are kept, ordered by Distance with the closest first.
			// Example: target D with parent C with parent B gives a relation to D distance 0 and a
			// relation to B distance 2, and an unrelated relation is dropped. Without a target,
			// all relations are returned in their stored order. List.Sort is unstable, so
			// relations with equal distance may come out in any order.
			List<SMRelation> sorted;

			//Relation to target meta class -> specify relations with less distance to concrete target
			if (target != null)
			{
				sorted = new List<SMRelation>();
				var relations2Distance = new Dictionary<SMRelation, int>();
				foreach (SMRelation relation in AllRelations())
				{
					int dist = Distance(relation.RightTargetMetaClass, target, 0);
					if (dist < int.MaxValue)
					{
						relations2Distance.Add(relation, dist);
					}
				}
				// If no relation is compatible, the result is an empty list, not null.
				if (relations2Distance.Count > 0)
				{
					sorted.AddRange(relations2Distance.Keys);

					sorted.Sort(new Comparison<SMRelation>((x, y) => 
					{
						return relations2Distance[x].CompareTo(relations2Distance[y]);
					}));
					relations2Distance.Clear();
				}
			}
			else
			{
				sorted = new List<SMRelation>(AllRelations());
			}

			return sorted;
		}

		public SMRelation CreateNewRelation(SMMetaClass target)
		{
			SMRelation rel = null;
			// A null target adds nothing and returns null. Otherwise the factory receives a new
			// Guid, this class's namespace, a unique name and a description, and the result is
			// stored among this class's own Relations.
			if (target != null)
			{
                rel = CommonAccess.SmartModelFactory.CreateRelationSmartModel(Guid.NewGuid(), Namespace, GetRelName(this, target), GetRelDescr(this, target), this, target);
				Relations.Add(rel);
			}
			return rel;
		}

		public SMRelation GetOrCreateRelation(SMMetaClass target)
		{
			// Own relations are searched first, and inherited ones only when none of the own
			// relations fits. The candidate with the smallest Distance wins. Because the
			// comparison is strict, the first relation found wins a tie.
			int smallestDistance = -1;
			SMRelation smallestRelation = null;
			foreach (SMRelation relation in Relations) //One that is most specific 
			{
				int dist = Distance(relation.RightTargetMetaClass, target, 0);
				if (dist < int.MaxValue && (smallestRelation == null || dist < smallestDistance))
				{
					smallestDistance = dist;
					smallestRelation = relation;
				}
			}

			if (smallestRelation == null) //look into inherited relations
			{
				foreach (SMRelation relation in InheritedRelations) //One that is most specific 
				{
					int dist = Distance(relation.RightTargetMetaClass, target, 0);
					if (dist < int.MaxValue && (smallestRelation == null || dist < smallestDistance))
					{
						smallestDistance = dist;
						smallestRelation = relation;
					}
				}
			}

			// A new relation is created only when neither pass found a compatible one. For a null
			// target every distance is int.MaxValue, so the call ends in CreateNewRelation(null),
			// which returns null.
			if (smallestRelation == null)
			{
				smallestRelation = CreateNewRelation(target);
			}

			return smallestRelation;
		}

		private string GetRelName(SMMetaClass left, SMMetaClass right)
		{
            // Example: classes named Pump and Valve give "REL_Pump_Valve". If that name is taken
            // the result is "REL_Pump_Valve_1", then "_2", and so on. Only this class's own
            // Relations are checked, and a null class contributes an empty name part.
            string relName = "REL_" + left?.Name + "_" + right?.Name;
            string newName = relName;
            var count = 1;
            while (Relations.FirstOrDefault(r => r.Name == newName) != null)
            {
                newName = relName + "_" + count;
                ++count;
            }
			return newName;
		}

		private string GetRelDescr(SMMetaClass left, SMMetaClass right)
		{
			// Uses ToString of each class, so the text includes the display text and the own
			// meta-property count.
			return "Relation [" + left?.ToString() + " -> " + right?.ToString() + "]";
		}

		/// <summary>
		/// Returns a distance value that measures the "distance" of parent classification "this" to instance it 
		/// </summary>
		/// <param name="moreSpecific"></param>
		/// <returns></returns>
		public int AssignableDistance(SMMetaClass moreSpecific)
		{
			// Counts the Parent steps from moreSpecific up to a class that soft-equals this one.
			// The result is 0 for the class itself and int.MaxValue when the chain ends without a
			// match or when either class is null.
			return Distance(this, moreSpecific, 0);
		}

		/// <summary>
		/// General.AssignableDistance(specific);
		/// </summary>
		protected int Distance(SMMetaClass general, SMMetaClass specific, int offset)
		{
			// Each recursive call moves to specific.Parent and adds one to offset. Example: with
			// specific C, parent B, grandparent A and general A, C does not match (offset 1), B
			// does not match (offset 2), and A matches, so the result is 2. Running off the top of
			// the chain gives int.MaxValue.
			if (specific == null || general == null)
			{
				return int.MaxValue;
			}
			else if (general.SoftEquals(specific))
			{
				return offset;
			}
			else
			{
				return Distance(general, specific.Parent, offset + 1);
			}
		}

        public SMCollection<SMRelation> AllRelations()
        {
            // Same layout as AllMetaProperties: own relations first, then inherited copies.
            var list = new SMCollection<SMRelation>(Relations, true);
            list.AddAll(InheritedRelations);
            return list;
        }

		[DataMember]
		public SMCollection<SMRelation> Relations
		{
			get { return m_relations ?? (m_relations = new SMCollection<SMRelation>()); }
			set { m_relations = value; }
		}

        public SMCollection<SMRelation> InheritedRelations
        {
            get
            {
                // Built the same way as InheritedMetaProperties. The parent's own relations come
                // first, then the parent's inherited ones, each a ShallowCopy marked IsInherited,
                // over a List snapshot.
                var list = new SMCollection<SMRelation>();
                if (Parent != null)
                {
                    List<SMRelation> parentRelations = new List<SMRelation>(Parent.Relations);
                    foreach (var p in parentRelations)
                    {
                        if (p != null)
                        {
							SMRelation relationCopy = (SMRelation)p.ShallowCopy();
							if (relationCopy != null)
                            {
                                relationCopy.IsInherited = true;
                                list.Add(relationCopy);
                            }
                        }
                    }
                    parentRelations.Clear();

                    var inherited = new List<SMRelation>(Parent.InheritedRelations);
                    foreach (var p in inherited)
                    {
                        if (p != null)
                        {
                            var relationCopy = (SMRelation)p.ShallowCopy();
                            if (relationCopy != null)
                            {
                                relationCopy.IsInherited = true;
                                list.Add(relationCopy);
                            }
                        }
                    }
                    inherited.Clear();
                }
                return list;
            }
        }

        [DataMember]
        public SMCollection<SMClassification> Classifications
        {
            get { return m_classifications ?? (m_classifications = new SMCollection<SMClassification>()); }
            set { m_classifications = value; }
        }

        [DataMember(IsRequired = false)]
        public SMCollection<SMMetaClass> Derivates 
        {
            get { return m_derivates ?? (m_derivates = new SMCollection<SMMetaClass>()); }
            internal set { m_derivates = value; }
        }

        [DataMember(IsRequired = false)]
        public SMCollection<SMInstance> Instances 
        {
            get { return m_instances ?? (m_instances = new SMCollection<SMInstance>()); }
            internal set { m_instances = value; }
        }

        [DataMember]
        public virtual SMMetaClass Parent
        {
            get { return m_parent; }
            // Only a direct self-parent is refused, and that assignment is silently ignored.
            set { 
                if (value != this)
                    m_parent = value;
            }
        }

		[DataMember]
		public virtual SMMetaProxy MetaProxy
		{
			get;
			set;
		}

		public bool HasCode
		{
			// False when no Code is set.
			get { return this.Code?.HasCustomCode() ?? false; }
		}

		[DataMember]
		public virtual SMClassCode Code
		{
			get { return m_classCode; }
			set { m_classCode = value; }
		}

		public override byte[] Icon
		{
			get
			{
				// Falls back to the parent's icon. Parent.Icon goes through this same getter, so
				// the search continues up the chain until some class has its own icon.
				if (base.Icon != null)
					return base.Icon;
				else if (Parent != null && Parent.Icon != null)
					return Parent.Icon;
				else
					return null;
			}
			set
			{
				base.Icon = value;
			}
		}

		public bool AddClassification(SMClassification classification)
        {
            bool result = false;
            lock (m_classificationlock ?? (m_classificationlock = new object()))
            {
                // Works on the backing field directly. A soft-equivalent classification that is a
                // different object is replaced by the argument. The method returns false only when
                // the stored equivalent is the very same object.
                var equivalentClassification = m_classifications.FindSoftEquivalent(classification);
                if (equivalentClassification != classification)
                {
                    if (equivalentClassification != null)
                    {
                        m_classifications.Remove(equivalentClassification);
                    }
                    m_classifications.Add(classification);
                    result = true;
                }
            }
            return result;
        }

        public bool RemoveClassification(SMClassification classification)
        {
            lock (m_classificationlock ?? (m_classificationlock = new object()))
            {
                // Removes whichever stored classification is soft-equivalent, which may be a
                // different object from the argument.
                var equivalentClassification = m_classifications.FindSoftEquivalent(classification);
                if (equivalentClassification != null)
                {
                    m_classifications.Remove(equivalentClassification);
                    return true;
                }
            }
            return false;
        }

        public bool AddCopyOfMetaProperty(SMMetaProperty property, int idx = -1)
        {
            lock (m_propertylock ?? (m_propertylock = new object()))
            {
                // The property is shallow-copied and wrapped in a new link with a fresh Guid that
                // points at this class. OrderID is set only when idx is 0 or more.
                var copiedProperty = (SMMetaProperty)property.ShallowCopy();

                var m2p = CommonAccess.SmartModelFactory.CreateMetaClass2MetaPropertySmartModel(Guid.NewGuid(), this, copiedProperty);
                m2p.MetaClass = this;
                m2p.AreExtendedDetailsSpecified = true;
                if (!(idx < 0)) m2p.OrderID = idx;

                // Matching is by meta-property name against own and inherited links. A deleted own
                // link is revived, the new link is discarded and its idx is not applied. A missing
                // match, or a deleted inherited match, adds the new link. A live match adds
                // nothing and the method returns false.
                var allMetaProperties = AllMetaProperties();
                var other = allMetaProperties.Find(m => m.MetaProperty != null && m.MetaProperty.Name == m2p.MetaProperty.Name);
                if (other != null && other.Deleted && !other.IsInherited)
                {
                    other.Deleted = false;
                    return true;
                }
                else if (other == null || other.Deleted)
                {
                    m_metaProperties.Add(m2p);
                    return true;
                }
            }
            return false;
        }

        public SmartModelChangeLog ImplementClassification(SMClassification classification)
        {
            var log = new SmartModelChangeLog(true);
            if (classification?.MetaProperties != null)
            {
				// AddCopyOfMetaProperty takes this same lock again. C# locks are re-entrant on the
				// same thread, so the nested acquisition does not deadlock.
				lock (m_propertylock ?? (m_propertylock = new object()))
				{
					bool changed = false;
					foreach (var item in classification.MetaProperties)
					{
						if (item?.MetaProperty != null)
						{
							if (AddCopyOfMetaProperty(item.MetaProperty, -1))
							{
								// The logged link is the first own link with that name. For a
								// revived link this is the existing link, not the discarded new
								// one.
								var mp = MetaProperties.Find(mp2 => mp2.MetaProperty.Name == item.MetaProperty.Name);
								if (mp != null)
								{
									log.Add(new SmartModelChange(mp, Added.Instance));
									changed = true;
								}
							}
						}
					}
					// DependencyAdded is logged once for the class, and only if at least one
					// property was added.
					if (changed)
						log.Add(new SmartModelChange(this, DependencyAdded.Instance));
				}
            }
            return log;
        }

        public SmartModelChangeLog ExemptClassification(SMClassification classification)
        {
            var log = new SmartModelChangeLog(true);

            if (classification?.MetaProperties != null)
            {
				lock (m_propertylock ?? (m_propertylock = new object()))
				{
					bool changed = false;
					foreach (var item in classification.MetaProperties)
					{
						if (item?.MetaProperty != null)
						{
							// Only own links are searched, so inherited links with that name stay.
							// Find removes just the first match for each name.
							var m2p = MetaProperties.Find(mp => mp.MetaProperty.Name == item.MetaProperty.Name);
							if (m2p != null)
							{
								MetaProperties.Remove(m2p);
								log.Add(new SmartModelChange(m2p, Removed.Instance));
								changed = true;
							}
						}
					}
					// DependencyRemoved is logged once, and only when something was removed.
					if (changed)
						log.Add(new SmartModelChange(this, DependencyRemoved.Instance));
				}
            }

            return log;
        }

        public bool ImplementsClassification(SMClassification classification)
        {
            // A null classification, or one without meta properties, counts as implemented.
            // Otherwise each non-null meta property needs an own link with the same name, whatever
            // its Deleted flag; inherited links are not considered.
            if (classification?.MetaProperties != null)
            {
				lock (m_propertylock ?? (m_propertylock = new object()))
				{
					foreach (var item in classification.MetaProperties)
					{
						if (item?.MetaProperty != null)
						{
							var prop = MetaProperties.Find(mp => mp.MetaProperty.Name == item.MetaProperty.Name);
							if (prop == null)
								return false;
						}
					}
				}
            }

            return true;
        }

        protected override bool InternalSoftEquals(SMObject other)
        {
            // Soft equality needs an SMMetaClass that CheckForConflictingType accepts and the same
            // IsSystemObject flag. Subclasses can override CheckForConflictingType to exclude more
            // types.
            return other is SMMetaClass && CheckForConflictingType(other) && other.IsSystemObject == IsSystemObject;
        }

        protected virtual bool CheckForConflictingType(SMObject other)
        {
            return !(other is SMClassification);
        }

        public override string ToString()
        {
            // Example: "Pump [3]" for a class with three own meta-property links.
            return DisplayText + " [" + MetaProperties.Count + "]";
        }

        public override SMObject Copy()
        {
            // Each own link and its meta property are shallow-copied, given new UBIKIDs and
            // pointed at the copy. Inherited links are not copied.
            SMMetaClass copy = base.Copy() as SMMetaClass;
            foreach (SMMetaClass2MetaProperty m2p in MetaProperties)
            {
                SMMetaClass2MetaProperty copiedConnection = m2p.ShallowCopy() as SMMetaClass2MetaProperty;
                SMMetaProperty copiedProperty = m2p.MetaProperty.ShallowCopy() as SMMetaProperty;

                copiedConnection.UBIKID = Guid.NewGuid();
                copiedConnection.MetaClass = copy;
                copiedConnection.MetaProperty = copiedProperty;
                copiedProperty.UBIKID = Guid.NewGuid();

                copy.MetaProperties.Add(copiedConnection);
            }
    
            copy.AreExtendedDetailsSpecified = true;
            return copy;
        }

        protected override void ClearCollections()
        {
            // The base collections are cleared first. Relations are not among the collections
            // cleared here.
            base.ClearCollections();
            MetaProperties.Clear();
            Derivates.Clear();
            Instances.Clear();
			Classifications.Clear();
        }
    }
}
