/*
 * Scopes one SMQueryItem inside an SMScopedQuery, linked through QueryScope, and adds a visibility
 * status, an order and a priority. New items start with the status text "Hidden", number 0 and
 * OrderID 0. The class doesn't override soft equality, so QueryScope plays no part in the base
 * check.
 */
using System;

using System.Runtime.Serialization;
using CYVIVEX.SmartModelling.Common.Models.Enum;

namespace CYVIVEX.SmartModelling.Common.Models.ACM
{
    [Serializable, DataContract(IsReference = true)]
    public class SMScopedQueryItem : SMScopedObject<SMQueryItem>
    {
        #region Fields

        private SMACMStatus m_acmVisibility = new SMACMStatus("Hidden", 0);

        #endregion
        #region Properties

        [DataMember]
        public SMScopedQuery QueryScope { get; set; }

        [DataMember]
        public SMACMStatus ACMStatus
        {
            get { return m_acmVisibility; }
            set { m_acmVisibility = value; }
        }

        private int m_orderID = 0;
        [DataMember]
        public int OrderID
        {
            get { return m_orderID; }
            set { m_orderID = value; }
        }

        [DataMember]
        public int Priority { get; set; }

        #endregion
    }
}
