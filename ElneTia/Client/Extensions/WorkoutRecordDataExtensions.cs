/*
 * Decides whether a ride reached the end of its non-fake intervals.
 */
using System.Linq;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Extensions
{
    public static class WorkoutRecordDataExtensions
    {
        public static bool IsRideComplete(this IWorkoutRecordData data)
        {
            // A ride with no recorded workout data counts as complete.
            if (!data.WorkoutData.Any())
            {
                return true;
            }

            // Takes the latest End among the non-fake intervals, or null if there are none, which
            // counts as incomplete.
            var max = data.CourseIntervalData.Where(x => !x.IsFake).Select(x => x.End).Cast<int?>().DefaultIfEmpty(null).Max();
            if (max == null)
            {
                return false;
            }

            return data.WorkoutData.Max(x => x.Ticks) >= max;
        }
    }
}
