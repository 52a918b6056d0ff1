/*
 * Carries the outcome of GetPlanDetailsQuery.Execute. When ErrorMessage is set, the other members
 * keep their defaults; otherwise the result holds the plan's identity, its week projections and
 * plan-wide statistics.
 */
using System;
using System.Collections.Generic;

namespace ElneTia.Client.Queries
{
    public class GetPlanDetailsQueryResult
    {
        public string AbbreviatedName { get; set; }

        /// <summary>
        /// This is a mean over individual workouts, unlike the per-week averages.
        /// </summary>
        public double AverageIntensityFactor { get; set; }

        public TimeSpan AverageTimePerWeek { get; set; }

        public double AverageTssPerWeek { get; set; }

        public double AverageWorkoutsPerWeek { get; set; }

        public string Description { get; set; }

        public string ErrorMessage { get; set; }

        public TimeSpan MaxTimePerWeek { get; set; }

        public int MaxWorkoutsPerWeek { get; set; }

        public TimeSpan MinTimePerWeek { get; set; }

        public int MinWorkoutsPerWeek { get; set; }

        public string Name { get; set; }

        public int PlanId { get; set; }

        /// <summary>
        /// Weeks come in ascending SortOrder, each with its workouts ordered by day.
        /// </summary>
        public IEnumerable<PlanWeekProjection> PlanWeeks { get; set; }

        public string ShortName { get; set; }

        public TimeSpan TotalTime { get; set; }

        public double TotalTss { get; set; }

        public int TotalWorkouts { get; set; }
    }
}
