/*
 * Holds one calendar day's planned activities, annotations, planned workouts and rides, and
 * derives actual and prescribed duration and TSS totals from them. Every total reads Activities,
 * and the actual totals also read Rides, so these must be set before use.
 */
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using System;
using System.Linq;

namespace ElneTia.Client.Calendar
{
    public class CalendarDayData
    {
        public CalendarPlannedActivityData[] Activities { get; set; }
        public Annotation[] Annotations { get; set; }
        public Workout[] PlannedWorkouts { get; set; }
        public Ride[] Rides { get; set; }
        public DateTime Date { get; set; }

        /// <summary>
        /// Only manually completed activities count, using ActualDuration when present and Duration
        /// otherwise. For example, a Duration of 3600 with no actual value, plus an 1800-second
        /// ride, gives 1.5 hours.
        /// </summary>
        public TimeSpan ActualDuration =>
            TimeSpan.FromSeconds(
                Activities
                    .Where(x => x.IsManualComplete)
                    .Sum(x => x.ActualDuration ?? x.Duration) +
                Rides
                    .Select(x => x.WorkoutRecord)
                    .Sum(x => x.CalculateActualDuration().TotalSeconds));

        public TimeSpan PrescribedDuration =>
            TimeSpan.FromSeconds(Activities.Sum(x => x.Duration));

        /// <summary>
        /// Missing TSS counts as 0, and the cast truncates the summed total toward zero.
        /// </summary>
        public int ActualTss => (int)(
            Activities
                .Where(x => x.IsManualComplete)
                .Sum(x => x.ActualTss() ?? 0) +
            Rides
                .Select(x => x.WorkoutRecord)
                .Sum(x => x.Tss ?? 0));

        /// <summary>
        /// Counts every activity, whether completed or not.
        /// </summary>
        public int PrescribedTss => Activities.Sum(x => x.PrescribedTss());
    }
}
