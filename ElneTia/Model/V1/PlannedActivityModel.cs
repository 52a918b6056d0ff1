/*
 * Data-only record that pairs planned values for an activity with Actual counterparts, plus links
 * to a member, an optional group, a workout and a workout record.
 */
using System;
using ElneTia.Model.Enums;

namespace ElneTia.Model.V1
{
	public class PlannedActivityModel
	{
		public Guid Id { get; set; }

		public DateTime Created { get; set; }

		public int CreatorId { get; set; }

		public DateTime Updated { get; set; }

		public DateTime Date { get; set; }

		public TimeSpan? TimeOfDay { get; set; }

		public double? Distance3 { get; set; }

		public TimeSpan Duration { get; set; }

		public int MemberId { get; set; }

		public Guid? PlannedActivityGroupId { get; set; }

		public bool IsManualComplete { get; set; }

		public string Name { get; set; }

		public string Notes { get; set; }

		public RacePriority RacePriority { get; set; }

		public StressEstimateType StressEstimateType { get; set; }

		public decimal StressEstimateValue { get; set; }

		public ActivityType Type { get; set; }

		/// <summary>
		/// WorkoutId is an int and WorkoutRecordId is a Guid, matching the Id types of WorkoutModel
		/// and WorkoutRecordModel.
		/// </summary>
		public int? WorkoutId { get; set; }

		public Guid? WorkoutRecordId { get; set; }

		/// <summary>
		/// Every Actual field is nullable, so these fields can stay null while the planned fields
		/// always hold a value.
		/// </summary>
		public DateTime? ActualDate { get; set; }

		public double? ActualDistance3 { get; set; }

		public TimeSpan? ActualDuration { get; set; }

		public string ActualNotes { get; set; }

		public StressEstimateType? ActualStressEstimateType { get; set; }

		public decimal? ActualStressEstimateValue { get; set; }

		public int PlanIndex { get; set; }
	}
}
