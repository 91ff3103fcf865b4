using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace CYVIVEX.SmartModelling.Common.Models
{
    /// <summary>
    /// Base of every smart model: the descriptor (kernel id, name, namespace, descriptions), how far the model
    /// is specified, and the soft identity by which SMCollection, the merger and the change log find a model again.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    [KnownType("GetKnownTypes")]
    public abstract class SMObject : ISMObject
    {
        #region Fields

        /// <summary>
        /// Left out by both serializers, so a deserialized model gets a fresh ModelId and is never
        /// Equal to the object it was serialized from.
        /// </summary>
        [NonSerialized]
        private Guid m_modelId = Guid.NewGuid();
        private byte[] m_icon;
        private Dictionary<string, string> m_descriptionsByLanguage;
        /// <summary>
        /// Tags stay with the object in memory; after serialization they read as empty.
        /// </summary>
        [NonSerialized]
        private Dictionary<object, object> m_tags;

        #endregion

        #region Properties

        /// <summary>
        /// Identity of the kernel object this model stands for. It changes when a model is persisted as a new kernel object.
        /// </summary>
        [DataMember]
        public Guid UBIKID { get; set; }

        /// <summary>
        /// The UBIKID the model had before it was persisted under a new one; a model still matches its former self by it.
        /// </summary>
        [DataMember]
        public Guid? PreviousUBIKID { get; set; }

        /// <summary>
        /// Identity of this model object in memory: unique per object, never changed, not shared by copies.
        /// Collections and change logs key their models by it.
        /// </summary>
        public Guid ModelId
        {
            // Equals and GetHashCode rest on this value. Without the lazy assignment every
            // deserialized model would carry Guid.Empty and all of them would be Equal to one
            // another.
            get
            {
                // objects made by a serializer skip the field initializer
                if (m_modelId == Guid.Empty)
                {
                    m_modelId = Guid.NewGuid();
                }
                return m_modelId;
            }
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Namespace { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Localized descriptions: language name -> description.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> DescriptionsByLanguage
        {
            // Never null on read: a null that was set or deserialized is replaced by an empty
            // dictionary on the next read.
            get { return m_descriptionsByLanguage ?? (m_descriptionsByLanguage = new Dictionary<string, string>()); }
            set { m_descriptionsByLanguage = value; }
        }

        /// <summary>
        /// True for a built-in kernel object.
        /// </summary>
        [DataMember]
        public bool IsSystemObject { get; set; }

        /// <summary>
        /// Marks the model for deletion: persisting it deletes its kernel object.
        /// </summary>
        [DataMember]
        public bool Deleted { get; set; }

        [DataMember]
        public virtual byte[] Icon
        {
            get { return m_icon; }
            set { m_icon = value; }
        }

        /// <summary>
        /// Falls back to Description when Name is null or empty, so the result is null if both are.
        /// </summary>
        public virtual string DisplayText
        {
            get
            {
                if (!string.IsNullOrEmpty(Name))
                    return Name;

                return Description;
            }
        }

        /// <summary>
        /// Annotations of this model object; they are neither persisted nor merged.
        /// </summary>
        public Dictionary<object, object> Tags
        {
            get { return m_tags ?? (m_tags = new Dictionary<object, object>()); }
            set { m_tags = value; }
        }

        #endregion

        #region Grade of specification

        [DataMember]
        public GradeOfSpecification GradeOfSpecification { get; set; }

        /// <summary>
        /// View on GradeOfSpecification: the direct dependencies (references and child collections) are known.
        /// </summary>
        public bool AreDirectDependenciesSpecified
        {
            get { return GradeOfSpecification >= GradeOfSpecification.DIRECT_DEPENDENCIES_SPECIFIED; }
            // Setting true only raises the grade to DIRECT_DEPENDENCIES_SPECIFIED and never lowers
            // EXTENDED_DETAILS_SPECIFIED. Setting false drops any grade at or above
            // DIRECT_DEPENDENCIES_SPECIFIED to DESCRIPTOR_SPECIFIED, so false on a fully specified
            // model loses the extended details too.
            set
            {
                if (value && !AreDirectDependenciesSpecified)
                {
                    GradeOfSpecification = GradeOfSpecification.DIRECT_DEPENDENCIES_SPECIFIED;
                }
                else if (!value && AreDirectDependenciesSpecified)
                {
                    GradeOfSpecification = GradeOfSpecification.DESCRIPTOR_SPECIFIED;
                }
            }
        }

        /// <summary>
        /// View on GradeOfSpecification: the model is fully specified.
        /// </summary>
        public bool AreExtendedDetailsSpecified
        {
            get { return GradeOfSpecification >= GradeOfSpecification.EXTENDED_DETAILS_SPECIFIED; }
            // Setting true always assigns EXTENDED_DETAILS_SPECIFIED. Setting false drops a fully
            // specified model to DIRECT_DEPENDENCIES_SPECIFIED and leaves lower grades alone.
            set
            {
                if (value)
                {
                    GradeOfSpecification = GradeOfSpecification.EXTENDED_DETAILS_SPECIFIED;
                }
                else if (AreExtendedDetailsSpecified)
                {
                    GradeOfSpecification = GradeOfSpecification.DIRECT_DEPENDENCIES_SPECIFIED;
                }
            }
        }

        #endregion

        #region Soft equality

        public virtual bool IsNameRelevant
        {
            get { return true; }
        }

        public virtual bool IsNamespaceRelevant
        {
            get { return false; }
        }

        /// <summary>
        /// Two models of the same type with the same UBIKID are soft equal, whatever else differs.
        /// </summary>
        public virtual bool IsEqualUIDSufficientForSoftEquals
        {
            get { return false; }
        }

        /// <summary>
        /// Two models of the same type are soft equal only if their UBIKIDs match.
        /// </summary>
        public virtual bool IsEqualUIDEssentialForSoftEquals
        {
            get { return false; }
        }

        /// <summary>
        /// True if the other model stands for the same thing as this one: same concrete type, and then by UBIKID,
        /// name and namespace as the switches above say, and by the criteria of InternalSoftEquals.
        /// </summary>
        public bool SoftEquals(ISMObject other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            SMObject o = other as SMObject;
            // The concrete types must be identical, so a derived model never matches one of its
            // base type.
            if (o == null || o.GetType() != GetType())
                return false;

            bool uidEqual = HasEqualUID(o);
            // Checked before the name, so a renamed model still matches by UBIKID where that
            // suffices.
            if (uidEqual && IsEqualUIDSufficientForSoftEquals)
                return true;

            // Where the UBIKID is essential, a differing one decides against, whatever name and
            // namespace say. Two models with empty UBIKIDs also fail here.
            if (!uidEqual && IsEqualUIDEssentialForSoftEquals)
                return false;

            // string.Equals treats two null names as equal.
            if (IsNameRelevant && !string.Equals(Name, o.Name))
                return false;

            if (IsNamespaceRelevant && !string.Equals(Namespace, o.Namespace))
                return false;

            return InternalSoftEquals(o);
        }

        /// <summary>
        /// Type specific criteria of SoftEquals; called for a model of the same concrete type.
        /// </summary>
        protected virtual bool InternalSoftEquals(SMObject other)
        {
            // Without an override the checks in SoftEquals alone decide.
            return other != null && other.GetType() == GetType();
        }

        /// <summary>
        /// Keys that every soft equal model shares; SMCollection intersects the models found by them.
        /// </summary>
        public virtual List<object> GetEssentialSoftEqualsKeys()
        {
            // The type is always a key, so models of different types are never compared. A null
            // name adds no key and so does not narrow the candidates.
            var keys = new List<object>();
            keys.Add(GetType());
            if (IsNameRelevant && Name != null)
            {
                keys.Add(Name);
            }
            if (IsEqualUIDEssentialForSoftEquals && UBIKID != Guid.Empty)
            {
                keys.Add(GetUIDKey(UBIKID));
            }
            return keys;
        }

        /// <summary>
        /// Keys tried first by SMCollection; if any of them finds models, only those are compared.
        /// Given only where a matching UBIKID decides soft equality, so that a hit cannot hide a better match.
        /// </summary>
        public virtual List<object> GetOptimisticSoftEqualsKeys()
        {
            var keys = new List<object>();
            if (IsEqualUIDSufficientForSoftEquals || IsEqualUIDEssentialForSoftEquals)
            {
                // An empty UBIKID gives no key, since every model without a kernel id would share
                // it.
                if (UBIKID != Guid.Empty)
                {
                    keys.Add(GetUIDKey(UBIKID));
                }
                // Lets a lookup find a model stored under its former id. Skipped when it equals
                // UBIKID, which is already a key.
                if (PreviousUBIKID.HasValue && PreviousUBIKID.Value != Guid.Empty && PreviousUBIKID.Value != UBIKID)
                {
                    keys.Add(GetUIDKey(PreviousUBIKID.Value));
                }
            }
            return keys;
        }

        /// <summary>
        /// Further keys a model can be looked up by, e.g. SMCollection.FindFirstSoftEquivalent(name).
        /// </summary>
        public virtual List<object> GetNiceToHaveSoftEqualsKeys()
        {
            var keys = new List<object>();
            if (Name != null)
            {
                keys.Add(Name);
            }
            return keys;
        }

        /// <summary>
        /// True if both models are null or soft equal; for the references a model's soft equality depends on.
        /// </summary>
        protected static bool AreSoftEqual(SMObject model, SMObject other)
        {
            // A null reference matches only another null reference.
            return model == null ? other == null : model.SoftEquals(other);
        }

        private object GetUIDKey(Guid uid)
        {
            // Paired with the type so that equal ids of different model types, and name keys,
            // never collide; Tuple compares by value.
            return Tuple.Create(GetType(), uid);
        }

        private bool HasEqualUID(SMObject other)
        {
            // Matches when the ids agree or either side's PreviousUBIKID equals the other's
            // UBIKID. Example: A was saved under Y with PreviousUBIKID X, and B still has X, so
            // they match. Empty UBIKIDs never match, and two equal PreviousUBIKIDs alone do not.
            if (UBIKID != Guid.Empty && (UBIKID == other.UBIKID || UBIKID == other.PreviousUBIKID))
                return true;

            return other.UBIKID != Guid.Empty && PreviousUBIKID == other.UBIKID;
        }

        #endregion

        #region Equality

        /// <summary>
        /// The same model object: same ModelId.
        /// </summary>
        public virtual bool Equals(SMObject other)
        {
            // Identity of the model object, not of the kernel object: two models with the same
            // UBIKID are Equal only if they share the ModelId. SoftEquals matches by kernel
            // object. This agrees with GetHashCode.
            if (ReferenceEquals(other, null))
                return false;

            return ReferenceEquals(this, other) || ModelId == other.ModelId;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SMObject);
        }

        public override int GetHashCode()
        {
            return ModelId.GetHashCode();
        }

        #endregion

        #region Copy

        /// <summary>
        /// A new model object of the same type with the same values and references; its collections are
        /// its own but hold the same models.
        /// </summary>
        public virtual SMObject ShallowCopy()
        {
            SMObject copy = (SMObject)MemberwiseClone();
            // MemberwiseClone copies the ModelId too; without a new one the copy would be Equal to
            // the original and share its hash.
            copy.m_modelId = Guid.NewGuid();
            // The dictionaries are copied so that changing the copy's entries leaves the
            // original's alone; keys and values are still shared.
            copy.m_descriptionsByLanguage = m_descriptionsByLanguage != null ? new Dictionary<string, string>(m_descriptionsByLanguage) : null;
            copy.m_tags = m_tags != null ? new Dictionary<object, object>(m_tags) : null;
            copy.DetachCollections();
            return copy;
        }

        /// <summary>
        /// A new model with the values of this one, a new UBIKID and empty collections.
        /// </summary>
        public virtual SMObject Copy()
        {
            SMObject copy = ShallowCopy();
            // With a new UBIKID and no PreviousUBIKID, the copy no longer matches the original by
            // id.
            copy.UBIKID = Guid.NewGuid();
            copy.PreviousUBIKID = null;
            copy.IsSystemObject = false;
            // With the base ShallowCopy the collections are detached by now, so clearing empties
            // the copy's collections only.
            copy.ClearCollections();
            return copy;
        }

        /// <summary>
        /// Empties the collections of dependencies; SMObject itself has none (descriptions and tags are kept).
        /// </summary>
        protected virtual void ClearCollections()
        {
        }

        private void DetachCollections()
        {
            // Walks from the concrete type up to, not including, SMObject. DeclaredOnly reads each
            // field once, at the type declaring it. SMObject's own dictionaries are handled in
            // ShallowCopy.
            for (Type type = GetType(); type != typeof(SMObject); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(this);
                    // GetGenericTypeDefinition throws for a non-generic type, so this check must
                    // come first.
                    if (value == null || !value.GetType().IsGenericType)
                        continue;

                    Type valueType = value.GetType();
                    Type definition = valueType.GetGenericTypeDefinition();
                    // Only values whose runtime type is exactly SMCollection<T> or List<T> get a
                    // new collection holding the same models. Subclasses, arrays and other
                    // collections stay shared with the original.
                    if (definition == typeof(SMCollection<>))
                    {
                        object useSoftEquals = valueType.GetProperty("UseSoftEqualsOnAddOrRemove").GetValue(value);
                        // Needs a constructor taking the source collection and the flag; Activator
                        // throws MissingMethodException otherwise.
                        field.SetValue(this, Activator.CreateInstance(valueType, value, useSoftEquals));
                    }
                    else if (definition == typeof(List<>))
                    {
                        field.SetValue(this, Activator.CreateInstance(valueType, value));
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Named by the KnownType attribute, so it must keep this name. It lists every concrete,
        /// closed SMObject type of this assembly, so DataContractSerializer accepts them where
        /// SMObject is declared. Types from other assemblies are not listed.
        /// </summary>
        private static IEnumerable<Type> GetKnownTypes()
        {
            return typeof(SMObject).Assembly.GetTypes().Where(t => typeof(SMObject).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters);
        }
    }
}
