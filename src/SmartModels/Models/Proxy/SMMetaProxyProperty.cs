/*
 * One property of an SMMetaProxy, holding its name mapping, data type, external ID, key flag,
 * export and import flags, and an optional reference to another proxy. It counts as a reference
 * property exactly when ReferenceTargetMetaProxy is set. Soft equality here compares only the
 * owning proxies.
 */
using System;

using System.Runtime.Serialization;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Models.Enum;

namespace CYVIVEX.SmartModelling.Common.SmartModels.Models.Proxy
{
    [Serializable, DataContract(IsReference = true)]
    public class SMMetaProxyProperty : SMObject
    {
        #region Fields

        /// <summary>
        /// Starts at the data type for the default PropertyTypes value.
        /// </summary>
        private SMPropertyTypes m_type = SMPropertyTypes.GetInstance(default(PropertyTypes));

        #endregion
        #region Properties

        [DataMember]
        public SMMetaProxy MetaProxy { get; set; }

        [DataMember]
        public bool IsInherited { get; set; }

        public bool IsReferenceProperty
        {
            get { return (ReferenceTargetMetaProxy != null); }
        }

        [DataMember]
        public SMMetaProxy ReferenceTargetMetaProxy { get; set; }

        [DataMember]
        public bool IsExternalPrimaryKey { get; set; }

        [DataMember]
        public string CYVIVEXPropertyName { get; set; }

        [DataMember]
        public virtual SMPropertyTypes DataType
        {
            get { return m_type; }
            set { m_type = value; }
        }

        [DataMember]
        public string ExternalPropertyID { get; set; }

        [DataMember]
        public bool Export { get; set; }

        [DataMember]
        public bool Import { get; set; }

        #endregion
        #region Check methods

        public override SMObject ShallowCopy()
        {
            // The copy keeps this UBIKID and every value passed to the factory, but IsInherited is
            // not among them. The owning proxy is passed as null and assigned afterwards.
            SMMetaProxyProperty newMp = CommonAccess.SmartModelFactory.CreateMetaProxyPropertySmartModel(base.UBIKID, base.Namespace, this.Name, this.Description, this.CYVIVEXPropertyName, this.DataType, this.ExternalPropertyID, this.IsExternalPrimaryKey, this.Export, this.Import, this.ReferenceTargetMetaProxy, null);
            newMp.MetaProxy = this.MetaProxy;
            return newMp;
        }

        protected override bool InternalSoftEquals(SMObject o)
        {
            if (o is SMMetaProxyProperty)
            {
                var other = o as SMMetaProxyProperty;
                var isEqual = false;
                
                // This override doesn't call the base one. Two properties match when both have no
                // proxy or when their proxies soft-equal, whatever their names; a proxy on only
                // one side fails.
                if (this.MetaProxy == null)
                {
                    isEqual = other.MetaProxy == null;
                }
                else
                {
                    if (other.MetaProxy != null)
                        isEqual = this.MetaProxy.SoftEquals(other.MetaProxy);
                }

                return isEqual;
            }
            else
            {
                return false;
            }
        }
        #endregion
    }
}
