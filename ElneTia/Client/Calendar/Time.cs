using System;
using ElneTia.Client.Domain;

namespace ElneTia.Client.Calendar
{
    public static class Time
    {
        /// <summary>
        /// Convert the given time with a destination time zone. Convert exceptions are logged and the original time is returned.
        /// </summary>
        /// <returns>The safe converted time.</returns>
        /// <param name="date">Time.</param>
        /// <param name="destinationTimeZone">Destination time zone.</param>
        public static DateTime SafeConvertTime(DateTime date, TimeZoneInfo destinationTimeZone)
        {
            // Any failure, such as a kind/zone mismatch, is logged and the input comes back
            // unchanged, so callers may get an unconverted time.
            try
            {
                return TimeZoneInfo.ConvertTime(date, destinationTimeZone);
            }
            catch (Exception ex)
            {
                TrackingLastFileLogger.Log(string.Format("WARN Failed to convert date {0} to target timezone {1}: {2}", date, destinationTimeZone, ex), nameof(Time), true);
                return date;
            }
        }

        public static DateTime ToMemberTime(Member member, DateTime time)
        {
            // With no member there is no time zone, so DateTime.MinValue comes back rather than an
            // exception being thrown.
            if (member == null)
            {
                return default(DateTime);
            }

            var converted = SafeConvertTime(time, member.TimeZone);
            // The result is the converted time with its kind set to Unspecified.
            var unspecifiedTime = DateTime.SpecifyKind(converted, DateTimeKind.Unspecified);
            return unspecifiedTime;
        }
    }
}
