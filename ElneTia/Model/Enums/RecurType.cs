/*
 * Flags enum: each member is a distinct bit, so values combine with OR.
 */
using System;

namespace ElneTia.Model.Enums
{
    [Flags]
    public enum RecurType
    {
        Daily = 0x01,
        Weekly = 0x02,
        Monthly = 0x04,
        Custom = 0x08
    }
}
