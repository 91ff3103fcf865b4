using System;
using System.Runtime.Serialization;

namespace CYVIVEX.SmartModelling.Common.Models
{
    /// <summary>
    /// A classification: a meta class that other meta classes implement (see SMMetaClass.ImplementClassification).
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class SMClassification : SMMetaClass
    {
        #region Methods

        /// <summary>
        /// A classification is soft equal to classifications only, never to a plain meta class.
        /// </summary>
        protected override bool CheckForConflictingType(SMObject other)
        {
            // In SMMetaClass.InternalSoftEquals this makes a classification match only another
            // classification with the same IsSystemObject flag.
            return other is SMClassification;
        }

        #endregion
    }
}
