/*
 * Derives the figures shown for a planned activity: distance, duration, notes and training stress,
 * each as planned or as actually recorded. The Actual methods return null or zero until
 * IsManualComplete is set, and after that they prefer actual values over planned ones. The Display
 * methods combine actual and prescribed results into the value to show. Stress is either a direct
 * score or an estimate from a rating and a duration through Calculations.EstimateTss. The file
 * also holds a plain VideoPublisher data class.
 */
using System;
using System.Collections.Generic;
using ElneTia.Model.Enums;
using ElneTia.Utilities;

namespace ElneTia.Client.Interfaces
{
    public static class IPlannedActivityExtensions
    {
        /// <summary>
        /// Yields one date per whole day of Duration seconds, starting at Date: 172800 seconds
        /// gives Date and Date+1, while anything under 86400 seconds yields nothing because the
        /// fraction is truncated.
        /// </summary>
        public static IEnumerable<DateTime> DayRange(this IPlannedActivity activity)
        {
            var timeSpan = TimeSpan.FromSeconds(activity.Duration);
            var days = (int)timeSpan.TotalDays;
            for (var i = 0; i < days; i++)
                yield return activity.Date.AddDays(i);
        }

        public static double? GetActualDistance(this IPlannedActivity activity)
        {
            // Actual distance applies only to completed outside activities, and a missing
            // ActualDistance falls back to the planned Distance.
            if (!activity.IsManualComplete) return null;

            // Not sure if it can happen, but guard against it anyways
            if (activity.Type != ActivityType.Outside) return null;

            return activity.ActualDistance ?? activity.Distance;
        }

        public static double? GetPrescribedDistance(this IPlannedActivity activity)
        {
            if (activity.Type != ActivityType.Outside) return null;

            return activity.Distance;
        }

        /// <summary>
        /// Zero until the activity is manually completed, then ActualDuration seconds, or the
        /// planned Duration if none was recorded.
        /// </summary>
        public static TimeSpan GetActualDuration(this IPlannedActivity activity)
        {
            if (!activity.IsManualComplete) return TimeSpan.Zero;
            return TimeSpan.FromSeconds(activity.ActualDuration ?? activity.Duration);
        }

        public static TimeSpan GetPrescribedDuration(this IPlannedActivity activity)
        {
            return TimeSpan.FromSeconds(activity.Duration);
        }

        /// <summary>
        /// Null unless the activity is completed and has a stress type; a direct score is rounded
        /// with Math.Round's default to-even rule, so 72.5 gives 72, and the Rpe case needs both a
        /// rating and an actual duration.
        /// </summary>
        public static int? ActualTss(this IPlannedActivity activity)
        {
            if (!activity.IsManualComplete) return null;

            if (activity.ActualStressEstimateType == null) return null;

            switch (activity.ActualStressEstimateType.Value)
            {
                case StressEstimateType.None:
                    return null;
                case StressEstimateType.Tss:
                    if (activity.ActualStressEstimateValue == null) return null;
                    return (int)Math.Round(activity.ActualStressEstimateValue.Value);
                case StressEstimateType.Rpe:
                    var rpe = activity.ActualStressEstimateValue;
                    var duration = activity.ActualDuration;
                    if (rpe == null || duration == null) return null;
                    return Calculations.EstimateTss((byte)rpe.Value, TimeSpan.FromSeconds(duration.Value));
                default:
                    // Unknown enum values are logged and treated as having no estimate.
                    TrackingLastFileLogger.Log($"Unhandled StressEstimateType: {activity.ActualStressEstimateType.Value}", nameof(ActualTss), true);
                    return null;
            }
        }

        /// <summary>
        /// Planned counterpart of ActualTss that returns 0 instead of null when no estimate
        /// applies, and uses the planned Duration for Rpe.
        /// </summary>
        public static int PrescribedTss(this IPlannedActivity activity)
        {
            switch (activity.StressEstimateType)
            {
                case StressEstimateType.None:
                    return 0;
                case StressEstimateType.Tss:
                    return (int)Math.Round(activity.StressEstimateValue);
                case StressEstimateType.Rpe:
                    return Calculations.EstimateTss((byte)activity.StressEstimateValue, TimeSpan.FromSeconds(activity.Duration));
                default:
                    TrackingLastFileLogger.Log($"Unhandled StressEstimateType: {activity.StressEstimateType}", nameof(PrescribedTss), true);
                    return 0;
            }
        }

        /// <summary>
        /// Completed outside activities show their actual distance, other outside activities their
        /// planned distance, and non-outside activities null.
        /// </summary>
        public static double? DisplayDistance(this IPlannedActivity activity)
            => GetActualDistance(activity) ?? GetPrescribedDistance(activity);

        /// <summary>
        /// Outside activities show no duration; other activities prefer ActualDuration without
        /// checking completion.
        /// </summary>
        public static TimeSpan? DisplayDuration(this IPlannedActivity activity)
            => activity.Type == ActivityType.Outside
                ? null as TimeSpan?
                : TimeSpan.FromSeconds(activity.ActualDuration ?? activity.Duration);

        /// <summary>
        /// Completed activities prefer ActualNotes and fall back to planned Notes when it is null.
        /// </summary>
        public static string DisplayNotes(this IPlannedActivity activity)
            => activity.IsManualComplete
                ? activity.ActualNotes ?? activity.Notes
                : activity.Notes;

        /// <summary>
        /// Null when the planned stress type is None, even if an actual estimate exists; otherwise
        /// the actual score if there is one, else the planned score, which may be 0.
        /// </summary>
        public static int? DisplayTss(this IPlannedActivity activity)
            => (activity.StressEstimateType == StressEstimateType.None)
                ? null as int?
                : activity.ActualTss() ?? activity.PrescribedTss();
    }

    public class VideoPublisher
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public object Logo { get; set; }
        public string Description { get; set; }
    }
}
