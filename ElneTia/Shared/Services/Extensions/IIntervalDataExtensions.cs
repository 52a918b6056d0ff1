/*
 * Extension helpers for interval data: they recognise the workout interval by its name, pad an
 * interval's tick range, and pick intervals worth summarising.
 */
using System;
using ElneTia.Interfaces;

namespace ElneTia.Shared.Services.Extensions
{
    public static class IIntervalDataExtensions
    {
        /// <summary>
        /// Matches the name "workout" ignoring case and surrounding spaces; a null name yields
        /// false.
        /// </summary>
        public static bool IsWorkoutInterval(this ICourseIntervalData data)
        {
            return data.Name?.ToLowerInvariant().Trim() == "workout";
        }

        public static bool IsWorkoutInterval(this IIntervalData data)
        {
            return data.Name?.ToLowerInvariant().Trim() == "workout";
        }

        /// <summary>
        /// Pads each end by about 5% of the length, at least 1 tick, then clamps to 0..totalTicks.
        /// For example, Start 100 and End 300 give 10 extra ticks, so the range becomes 90..310.
        /// </summary>
        public static void CalculatePaddedRangeTrimmedToRide(this IIntervalData interval, int totalTicks, out int start, out int end)
        {
            var extraItems = (int)Math.Max(1, Math.Round((interval.End - interval.Start) / 20d));

            start = Math.Max(0, interval.Start - extraItems);
            end = Math.Min(totalTicks, interval.End + extraItems);
        }

        /// <summary>
        /// Skips fake gap intervals and intervals with no recorded cadence, heart rate, power or
        /// distance.
        /// </summary>
        public static bool IsRelevantForLastIntervalSummary(this IIntervalData i)
        {
            return
                !i.IsFake &&
                (i.AverageCadence > 0 ||
                 i.AverageHeartRate > 0 ||
                 i.AveragePower > 0 ||
                 i.Distance > 0);
        }
    }
}
