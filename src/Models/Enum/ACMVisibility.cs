/*
 * ACM visibility levels, numbered 0 to 3, from not published up to writable.
 */
using System;

namespace CYVIVEX.SmartModelling.Common.Models.Enum
{
    public enum ACMVisibility
    {
        NOTPUBLISHED = 0,
        HIDDEN =1,
        VISIBLE=2,
        WRITABLE=3
    }

}
