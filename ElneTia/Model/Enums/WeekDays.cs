/*
 * Flags enum giving each weekday its own bit, Monday 0x01 through Sunday 0x40; None is zero.
 */
using System;

namespace ElneTia.Model.Enums
{
    [Flags]
    public enum WeekDays
    {
        None = 0x000,
        Monday = 0x001,
        Tuesday = 0x002,
        Wednesday = 0x004,
        Thursday = 0x008,
        Friday = 0x010,
        Saturday = 0x020,
        Sunday = 0x040
    }
}
