/*
 * Scopes an SMMetaClass within a context: it keeps a chosen subset of the meta class's properties
 * as SMScopedMetaProperty entries, a list of classifications, and creation and delete settings.
 * Properties enter through ScopeProperty, called directly, from
 * FillInScopedMetaPropertiesFromMetaClass, or from AddClassification via CheckClassification.
 * RemoveWrongScopedMetaProperties later drops entries that no longer match a live property of the
 * target. Soft equality between scoped meta classes needs equal targets and soft-equal contexts.
 */
using System;

using System.Runtime.Serialization;
using CYVIVEX.SmartModelling.Common.Attributes;
using CYVIVEX.SmartModelling.Common.Models.Enum;

namespace CYVIVEX.SmartModelling.Common.Models.ACM
{
    [Serializable, DataContract(IsReference = true)]
    public class SMScopedMetaClass : SMScopedObject<SMMetaClass>, ISMContextScope
    {
        #region Fields

        private SMCollection<SMClassification> m_classifications = new SMCollection<SMClassification>();
        private SMCollection<SMScopedMetaProperty> m_scopedProperties = new SMCollection<SMScopedMetaProperty>();
        /// <summary>
        /// Defaults to the same text and number that SMACMDeleteConfigExtensions maps from
        /// ACMDeleteConfig.NOTDELETEABLE, but as a separate instance.
        /// </summary>
        private SMACMDeleteConfig m_deleteConfig = new SMACMDeleteConfig("Not deleteable", 0);

        #endregion
        #region Properties

        [DataMember]
        public bool CreationAllowed { get; set; }

        [DataMember]
        public SMACMDeleteConfig DeleteConfig
        {
            get { return m_deleteConfig; }
            set { m_deleteConfig = value; }
        }

        [DataMember]
        public SMContext Context { get; set; }
        
        public SMMetaClass TargetMetaClass
        {
            get { return this.SMObject;  }
        }

        [DataMember]
        public SMCollection<SMClassification> ScopedClassifications
        {
            get { return m_classifications ?? (m_classifications = new SMCollection<SMClassification>()); }
            set { m_classifications = value; }
        }

        [DataMember]
        public SMCollection<SMScopedMetaProperty> ScopedProperties
        {
            get { return m_scopedProperties ?? (m_scopedProperties = new SMCollection<SMScopedMetaProperty>()); }
            set { m_scopedProperties = value; }
        }

        #endregion
        #region Public methods

        /// <summary>
        /// Remove scoped meta properties, which are not belongs to the target metaclass.
        /// </summary>
        public void RemoveWrongScopedMetaProperties()
        {
            // Runs only when a target exists and its direct dependencies are marked as specified;
            // otherwise the scope is left untouched.
            if (SMObject != null && this.SMObject.AreDirectDependenciesSpecified)
            {
                // The loop runs over a new collection built from ScopedProperties, not over
                // ScopedProperties itself, which is what the loop removes from.
                SMCollection<SMScopedMetaProperty> scopedProperties = new SMCollection<SMScopedMetaProperty>(this.ScopedProperties, true); 
                foreach (SMScopedMetaProperty smp in scopedProperties)
                {
                    // An entry is kept only when it is non-null, its target is non-null and not
                    // marked deleted, and that target soft-equals some property in
                    // AllMetaProperties; every other case falls through to removal.
                    bool removeProperty = true;

                    if (smp != null)
                    {
                        if (smp.SMObject != null)
                        {
                            if(!smp.SMObject.Deleted)
                            {
                                SMMetaClass2MetaProperty matchedProp = SMObject.AllMetaProperties().Find(
                                    (i) =>
                                    {
                                        return i.MetaProperty.SoftEquals(smp.SMObject);
                                    }
                                );

                                if (matchedProp != null)
                                {
                                    removeProperty = false;
                                }
                            }
                        }
                    }

                    if (removeProperty)
                    {
                        ScopedProperties.Remove(smp);
                    }
                }

            }

        }

        /// <summary>
        /// MetaClass scopes all its properties, which are already in the metaclass (with all subclasses)
        /// </summary>
        public void FillInScopedMetaPropertiesFromMetaClass()
        {
            // Inherited properties are scoped first, then the class's own ones, each through
            // ScopeProperty, so a property that is already scoped is not added twice.
            if (this.SMObject != null)
            {
                // scope all inherited meta properties
                foreach (SMMetaClass2MetaProperty mp in this.SMObject.InheritedMetaProperties)
                {
                    this.ScopeProperty(mp.MetaProperty);
                }

                // scope all meta properties
                foreach (SMMetaClass2MetaProperty mp in this.SMObject.MetaProperties)
                {
                    this.ScopeProperty(mp.MetaProperty);
                }


            }
        }

        public SMScopedMetaProperty ScopeProperty(SMMetaProperty metaProperty)
        {
            SMScopedMetaProperty smp = null;
            // Null names and names starting with the prefix LNK_GENERATED are skipped, and the
            // method returns null.
            if (metaProperty != null && metaProperty.Name != null && !metaProperty.Name.StartsWith("LNK_GENERATED"))
            {
                // The entry points to the meta class's own property that soft-equals the argument,
                // not to the argument itself; a property the target doesn't have yields null.
                SMMetaProperty prop = this.SMObject.AllMetaProperties().Find(m => m.MetaProperty.SoftEquals(metaProperty))?.MetaProperty;

                if (prop != null)
                {
                    // A new entry is built on every call, and its scope is set before the
                    // duplicate lookup so the comparison sees the same scope as stored entries; if
                    // an equal entry already exists, the new one is returned without being stored.
                    smp = CommonAccess.SmartModelFactory.CreateScopedMetaPropertySmartModel(prop);
                    smp.MetaClassScope = this;
                    smp.AreDirectDependenciesSpecified = true;
                    SMScopedMetaProperty oldOne = this.ScopedProperties.Find(i => i.SoftEquals(smp));
                    if (oldOne == null)
                    {
                        this.ScopedProperties.Add(smp);
                    }
                }
            }
            return smp;
        }


        public void AddClassification(SMClassification classification)
        {
            // Matching is by soft equality. A new classification is stored here and, when a target
            // exists, is also added to the target meta class, and its properties are scoped. A
            // soft-equal duplicate changes nothing.
            SMClassification oldOne = this.ScopedClassifications.Find(i => i.SoftEquals(classification));
            if (oldOne == null)
            {
                this.ScopedClassifications.Add(classification);
                if (this.SMObject != null)
                {
                    this.SMObject.AddClassification(classification);
                    CheckClassification(classification);
                }
            }

        }


        public void RemoveClassification(SMClassification classification)
        {
            // Removes the classification only from this scope; the target meta class and any
            // properties already scoped for it stay as they are.
            if (this.ScopedClassifications.Contains(classification))
                this.ScopedClassifications.Remove(classification);
        }

        protected void CheckClassification(SMClassification classification)
        {
            if (this.SMObject != null)
            {
                foreach (SMMetaClass2MetaProperty mp in classification.MetaProperties)
                {
                    this.ScopeProperty(mp.MetaProperty);
                }
            }
        }
        #endregion
        #region Check methods

        public override bool IsNameRelevant
        {
            get { return true; }
        }

        public override bool IsEqualUIDSufficientForSoftEquals
        {
            get { return false; }
        }

        protected override bool InternalSoftEquals(SMObject other)
        {
            if ((other is SMScopedMetaClass) && base.InternalSoftEquals(other))
            {
                var scoped = (other as SMScopedMetaClass);

                // Contexts match when both are null or when this context soft-equals the other
                // one; a null context here against a non-null one there fails.
                if ((this.Context == null && scoped.Context != null) ||
                    ((this.Context != null) && (!this.Context.SoftEquals(scoped.Context))))
                {
                    return false;
                }
                return true;
            }
            return false;
        }
        #endregion

        protected override void ClearCollections()
        {
            base.ClearCollections();
            ScopedClassifications.Clear();
            ScopedProperties.Clear();
        }
    }
}
