using System;
using System.Runtime.Serialization;

namespace CYVIVEX.SmartModelling.Common.Models
{
    /// <summary>
    /// A workflow definition.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class SMWorkflow : SMObject
    {
        #region Properties

        /// <summary>
        /// The workflow definition as XAML.
        /// </summary>
        [DataMember]
        public string XAML { get; set; }

        #endregion
    }
}
