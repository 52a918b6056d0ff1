/*
 * Formats durations as h:mm:ss, or as mm:ss when the hours part is zero. Days are not shown, so 26
 * hours prints as 2:00:00.
 */
using System;

namespace ElneTia.Client.Extensions
{
    public static class TimeSpanExtensions
    {
        public static string LongFormat(this TimeSpan value)
        {
            return value.ToString(@"h\:mm\:ss");
        }

        public static string ShortFormat(this TimeSpan value)
        {
            return value.ToString(value.Hours > 0 ? @"h\:mm\:ss" : @"mm\:ss");
        }
    }
}
