/*
 * Maps each ACMDeleteConfig value to one of three shared SMACMDeleteConfig objects, numbered 0 for
 * not deleteable, 1 for remove from owner and 2 for deleteable, so repeated calls return the same
 * instance.
 */
using System;
using CYVIVEX.SmartModelling.Common.Models.Enum;

namespace CYVIVEX.SmartModelling.Common.SmartModels.Models.Enum
{
    public static class SMACMDeleteConfigExtensions
    {
        public static SMACMDeleteConfig GetSMACMDeleteConfig(this ACMDeleteConfig val)
        {
            // Any enum value outside the three cases leaves this null, and null is returned.
            SMACMDeleteConfig deleteConfig = null;
            switch (val)
            {
                case ACMDeleteConfig.NOTDELETEABLE: deleteConfig = notdeleteable; break;
                case ACMDeleteConfig.REMOVEFROMOWNER: deleteConfig = removeFromOwner; break;
                case ACMDeleteConfig.DELETEABLE: deleteConfig = deleteable; break;
            }
            return deleteConfig;
        }

        static SMACMDeleteConfig notdeleteable = new SMACMDeleteConfig("Not deleteable", 0);
        static SMACMDeleteConfig removeFromOwner = new SMACMDeleteConfig("Remove from owner", 1);
        static SMACMDeleteConfig deleteable = new SMACMDeleteConfig("Deleteable", 2);
    }
}
