#nullable enable
namespace ElneTia.Model
{
    using System.Linq;

    /// <summary>
    /// Extensions to the Json Storage Packagee
    /// </summary>
    public static class JsonStoragePackageModelExtensions
    {
        private const int MaxAllowableMissingSeconds = 5;
        private const int LastTickToCheckForTrimming = 10;

        /// <summary>
        /// The tick the start of the workout should be trimmed to, or 0 when no trimming is needed
        /// </summary>
        public static int GetLeftTrimOffset(this JsonStoragePackageModel model)
        {
            // This counts the points within the first 10 ticks, ticks 0 to 9, that have no
            // distance value. A null WorkoutDataPoints throws here.
            var ticksMissingInLeadWindow =
                model.WorkoutDataPoints
                    .Count(p => !p.Distance.HasValue && p.Tick < LastTickToCheckForTrimming);

            // Trimming starts at 6 or more missing points. For example, if ticks 0 to 5 have no
            // distance and tick 6 has one, the count is 6, which is more than 5, so the trim goes
            // ahead.
            var shouldTrim = ticksMissingInLeadWindow > MaxAllowableMissingSeconds;
            if (!shouldTrim)
            {
                return 0;
            }

            // The new start is the first point after tick 5 that has a distance, which in the
            // example above is tick 6. If there is no such point, the result is 0 and nothing is
            // trimmed.
            var newFirstTick = model.WorkoutDataPoints.FirstOrDefault(p => p.Tick > MaxAllowableMissingSeconds && p.Distance.HasValue);
            return newFirstTick?.Tick ?? 0;
        }
    }
}
#nullable restore
