/*
 * A plain data holder that implements IPlannedActivity for the calendar. It keeps the planned
 * values of an activity (date, distance, duration, stress estimate, linked workout) next to
 * optional Actual* values, which stay null until something sets them.
 */
using System;
using ElneTia.Client.Interfaces;
using ElneTia.Model.Enums;

namespace ElneTia.Client.Calendar
{
    public class CalendarPlannedActivityData : IPlannedActivity
    {
        public string Id { get; set; }
        public DateTime Date { get; set; }
        public int? TimeOfDay { get; set; }

        public double? Distance { get; set; }
        public int Duration { get; set; }
        public int MemberId { get; set; }
        public Guid? PlannedActivityGroupId { get; set; }
        public bool IsManualComplete { get; set; }
        public string Name { get; set; }
        public string Notes { get; set; }
        public RacePriority RacePriority { get; set; }

        public StressEstimateType StressEstimateType { get; set; }

        public decimal StressEstimateValue { get; set; }

        public ActivityType Type { get; set; }
        public int? WorkoutId { get; set; }
        public string WorkoutRecordId { get; set; }
        /// <summary>
        /// ActualDate and PlanIndex can be set only from inside this assembly. Every other property
        /// has a public setter.
        /// </summary>
        public DateTime? ActualDate { get; internal set; }

        public double? ActualDistance { get; set; }

        public int? ActualDuration { get; set; }
        public string ActualNotes { get; set; }

        public StressEstimateType? ActualStressEstimateType { get; set; }

        public decimal? ActualStressEstimateValue { get; set; }
        public int? RecurrenceIndex { get; set; }
        public int PlanIndex { get; internal set; }
    }
}
