using System;

namespace ElneTia.Model
{
	/// <summary>
	/// This is a slim model to represent a tag from this app's perspective
	/// </summary>
	public class WorkoutTagModel
	{
		/// <summary>
		/// Id of the tag itself; workouts refer to it through WorkoutWorkoutTagModel.WorkoutTagId.
		/// </summary>
		public int Id { get; set; }
		public string Text { get; set; }
		public int MemberId { get; set; }
		public DateTime Updated { get; set; }
	}
}
