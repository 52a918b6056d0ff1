/*
 * Groups course data, recorded workout samples and an FTP value into one object.
 */
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Shared.Services.Domain
{
	[Preserve(AllMembers = true)]
	public class WorkoutDataBundle
	{
		public CourseData[] CourseData { get; set; }
		public WorkoutData[] WorkoutData { get; set; }
		public int Ftp { get; set; }
	}
}
