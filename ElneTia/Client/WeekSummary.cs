/*
 * Totals an array of workouts: TotalTicks is summed and read as seconds, so values of 3600 and
 * 1800 give 1.5 hours. An empty array yields zero time, zero count and zero Tss.
 */
using System;
using System.Linq;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;

namespace ElneTia.Client
{
    public class WeekSummary
    {
        public WeekSummary(Workout[] workouts)
        {
            Time = TimeSpan.FromSeconds(workouts.Sum(workout => workout.TotalTicks));
            WorkoutsCount = workouts.Count();
            Tss = workouts.Sum(x => x.Tss);
        }

        public TimeSpan Time { get; }
        public int WorkoutsCount { get; }
        public double Tss { get; }

    }
}
