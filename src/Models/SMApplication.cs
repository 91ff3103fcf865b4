/*
 * Holds an ACM application's contexts in a collection made on first read, and empties that
 * collection along with the base ones when Copy builds a new application.
 */
using System;
using System.Runtime.Serialization;

namespace CYVIVEX.SmartModelling.Common.Models
{
    /// <summary>
    /// ACM application: the root of its contexts.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class SMApplication : SMObject
    {
        #region Fields

        private SMCollection<SMContext> m_contexts;

        #endregion

        #region Properties

        [DataMember]
        public SMCollection<SMContext> Contexts
        {
            // Never returns null: a null field, whether unset or set to null, is replaced by a new
            // empty collection.
            get { return m_contexts ?? (m_contexts = new SMCollection<SMContext>()); }
            set { m_contexts = value; }
        }

        #endregion

        #region Methods

        protected override void ClearCollections()
        {
            base.ClearCollections();
            Contexts.Clear();
        }

        #endregion
    }
}
