/*
 * Workout shaper over a fixed course from a workout file. UpdateCourse replaces the course, its
 * intervals and the extend intervals in one call, copying the passed course and interval sequences
 * into new lists.
 */
using System.Collections.Generic;
using System.Linq;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Domain;

namespace ElneTia.Client.Player
{
	public class WorkoutShaper : BaseWorkoutShaper
	{
		public WorkoutShaper(IEnumerable<ICourseData> courseData, IEnumerable<ICourseIntervalData> courseIntervalData) : base(courseData, courseIntervalData)
		{
		}

		public void UpdateCourse(IEnumerable<ICourseData> courseData, IEnumerable<ICourseIntervalData> courseIntervals, IEnumerable<IExtendInterval> extendIntervals)
		{
			CourseData = courseData.ToList();
			CourseIntervalData = courseIntervals.ToList();
			ResetExtendIntervals(extendIntervals);
		}
	}
}
