/*
 * Represents a model instance typed by an SMMetaClass, with its own collection of property values
 * and a lookup of those values by name. Two instances are equal when they share a UBIKID. The
 * relation methods pass the call on to the meta class of this instance and of the target, so a
 * relation is found or created between classes rather than between individual instances.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CYVIVEX.Kernel;
using CYVIVEX.Kernel.Content.Items;
using CYVIVEX.SmartModelling.Common.Models.Interfaces;
using CYVIVEX.SmartModelling.Common.Models.ACM;
using CYVIVEX.Kernel.Content.Logging;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Models.Extensions;

using CYVIVEX.Kernel.Content;
using CYVIVEX.SmartModelling.Common.SmartModels;

namespace CYVIVEX.SmartModelling.Common.Models
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class SMInstance : SMObject, IScopable
    {
        [DataMember]
        public SMMetaClass MetaClass { get; set; }

        private SMCollection<SMProperty> m_properties;

        public SMProperty this[string propertyName]
        {
            // Returns the first entry that FindFirstSoftEquivalent matches to the given name.
            get { return Properties.FindFirstSoftEquivalent(propertyName); }
        }

        [DataMember]
        public SMCollection<SMProperty> Properties
        {
            get { return m_properties ?? (m_properties = new SMCollection<SMProperty>()); }
            set { m_properties = value; }
        }

        #region Equality

        /// <summary>
        /// Name, UID-sufficient and UID-essential flags together make soft equality depend on UID,
        /// not on the instance name.
        /// </summary>
        public override bool IsNameRelevant
        {
            get { return false; }
        }

        public override bool IsEqualUIDSufficientForSoftEquals
        {
            get
            {
                return true;
            }
        }

        public override bool IsEqualUIDEssentialForSoftEquals
        {
            get
            {
                return true;
            }
        }

        public override bool Equals(SMObject other)
        {
            // Only the UBIKID is compared. The meta class and the property values are ignored, and
            // any object that is not an SMInstance, null included, gives false.
            if (other is SMInstance)
            {
                SMInstance otherInstance = (SMInstance)other;
                if (otherInstance.UBIKID != this.UBIKID) return false;
                return true;
            }
            return false;
        }
        #endregion


        protected override void ClearCollections()
        {
            // Base collections are cleared first. The property getter recreates a null field, so
            // Clear never runs on null.
            base.ClearCollections();
            Properties.Clear();
        }

        public SMRelation GetOrCreateRelation(SMInstance target)
        {
            // Gives null when this instance has no meta class. A null target passes a null meta
            // class on, and GetOrCreateRelation then finds no match at any distance;
            // CreateNewRelation(null) returns null, so the result is null as well.
            return MetaClass?.GetOrCreateRelation(target?.MetaClass);
        }

        public SMRelation CreateNewRelation(SMInstance target)
        {
            // Unlike GetOrCreateRelation, this always adds a fresh relation to the meta class,
            // even when a fitting one already exists.
            return MetaClass?.CreateNewRelation(target?.MetaClass);
        }
    }
}
