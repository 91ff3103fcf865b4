/*
 * ACM delete options. The EnumMember values fix the serialized names, so renaming a member keeps
 * its serialized form, while changing a Value string changes it.
 */
using System;
using System.Runtime.Serialization;

namespace CYVIVEX.SmartModelling.Common.SmartModels.Models.Enum
{
    public enum ACMDeleteConfig
    {
        [EnumMember(Value = "NotDeleteable")]
        NOTDELETEABLE = 0,

        [EnumMember(Value = "RemoveFromOwner")]
        REMOVEFROMOWNER = 1,

        [EnumMember(Value = "Deleteable")]
        DELETEABLE = 2,
    }
}
