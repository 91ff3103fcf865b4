using System;
using CYVIVEX.SmartModelling.Common.Models.Enum;

namespace CYVIVEX.SmartModelling.Common.SmartModels.Models.Enum
{
    public static class SMACMDeleteConfigExtensions
    {
        public static SMACMDeleteConfig GetSMACMDeleteConfig(this ACMDeleteConfig val)
        {
            SMACMDeleteConfig enval = null;
            switch (val)
            {
                case ACMDeleteConfig.NOTDELETEABLE: enval = notdeleteable; break;
                case ACMDeleteConfig.REMOVEFROMOWNER: enval = remove; break;
                case ACMDeleteConfig.DELETEABLE: enval = delete; break;
            }
            return enval;
        }

        static SMACMDeleteConfig notdeleteable = new SMACMDeleteConfig("Not deleteable", 0);
        static SMACMDeleteConfig remove = new SMACMDeleteConfig("Remove from owner", 1);
        static SMACMDeleteConfig delete = new SMACMDeleteConfig("Deleteable", 2);
    }
}
