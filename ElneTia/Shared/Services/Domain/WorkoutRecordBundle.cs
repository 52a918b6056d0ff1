/*
 * Groups one workout record with its sample, interval and course arrays.
 */
using ElneTia.Shared.Services.Interfaces;

namespace ElneTia.Shared.Services.Domain
{
	public class WorkoutRecordBundle
	{
		public IWorkoutRecord WorkoutRecord { get; set; }

		/// <summary>
		/// The arrays start empty rather than null, but WorkoutRecord itself stays null until it is
		/// set.
		/// </summary>
		public WorkoutData[] WorkoutData { get; set; } = new WorkoutData[0];
		public IntervalData[] IntervalData { get; set; } = new IntervalData[0];

		public CourseData[] CourseData { get; set; }  = new CourseData[0];
		public CourseIntervalData[] CourseIntervalData { get; set; }  = new CourseIntervalData[0];
	}
}
