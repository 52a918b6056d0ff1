/*
 * Places a workout in a plan by week number and stored day index, with a support level and update
 * time. It also converts the stored day into System.DayOfWeek.
 */
using System;
using SQLite;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Interfaces.Enum;

namespace ElneTia.Client.Domain
{
    [Preserve(AllMembers = true)]
    public class PlanWorkout : IEntity<int>
    {
        /// <summary>
        /// Shifts the Monday-based stored index by one and wraps with % 7. Stored 0 (Monday) gives
        /// (0+1)%7 = 1 = Monday, and stored 6 (Sunday) gives 7%7 = 0 = Sunday.
        /// </summary>
        public DayOfWeek DayOfWeekEnumEquivalent
        {
            get
            {
                // The stored day of week starts at Monday instead of Sunday.
                var dayOfWeekAsDayOfWeekEnum = (DayOfWeek) ((DayOfWeek + 1) % 7);
                return dayOfWeekAsDayOfWeekEnum;
            }
        }

        #region properties

        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public ClientSupportLevel ClientSupportLevel { get; set; }

        /// <summary>
        /// PlanId and WorkoutId form one unique composite index, so a workout can appear at most
        /// once in a given plan, whatever its week or day.
        /// </summary>
        [Indexed(Name = "idx_PlanWorkout_PlanId", Order = 0, Unique = true)]
        public int PlanId { get; set; }

        [Indexed(Name = "idx_PlanWorkout_PlanId", Order = 1, Unique = true)]
        public int WorkoutId { get; set; }

        public int Week { get; set; }

        public int DayOfWeek { get; set; }

        public DateTime Updated { get; set; }

        #endregion properties
    }
}
