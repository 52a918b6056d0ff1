using System;

namespace ElneTia.Model
{
	/// <summary>
	/// This is a slim model to represent one of the association of many tags with a single workout
	/// </summary>
	public class WorkoutWorkoutTagModel
	{
		/// <summary>
		/// Id of the link row, not of the tag or the workout.
		/// </summary>
		public int Id { get; set; }
		/// <summary>
		/// Null when the link has no sort order.
		/// </summary>
		public int? SortOrder { get; set; }
		public int WorkoutTagId { get; set; }
		public int WorkoutId { get; set; }
		public DateTime Updated { get; set; }
	}
}
