/*
 * Workout source for a course read from a workout file. Ticks go through the shaper: inside an
 * extended interval, peak power, trainer mode and text are null or empty. Elsewhere the tick is
 * translated to its position in the unextended file before the reader is asked. Resuming replaces
 * the course with the ride file's own and rebuilds the stats tracker from it.
 */
using System.Linq;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Domain;
using ElneTia.Shared.Services.Services;

namespace ElneTia.Client.Player
{
	public class WorkoutSource : BaseWorkoutSource<WorkoutShaper>, IWorkoutSource
	{
		private readonly IWorkoutFileReader _workoutFileReader;
		private readonly IntervalStatsTracker _statsTracker;
		private readonly int _ftp;

		public WorkoutSource(IWorkoutFileReader workoutFileReader, IntervalStatsTracker statsTracker, int ftp) : 
			base(workoutFileReader, statsTracker, ftp, new WorkoutShaper(workoutFileReader.CourseData(), workoutFileReader.IntervalData()))
		{
			_workoutFileReader = workoutFileReader;
			_ftp = ftp;
			_statsTracker = statsTracker;

			NotifyCourseChanged();
			_statsTracker.ResetIntervals(WorkoutShaper.CourseIntervalData, ftp);
		}

		/// <summary>
		/// A free ride only when every course point has 0 FTP percent; an empty course also counts,
		/// as All is true for no elements.
		/// </summary>
		public bool IsFreeRide => _workoutFileReader.CourseData().All(d => d.FtpPercent == 0);
		
		public PeakPowerPhaseTarget PeakPowerPhaseTarget(int tick)
		{
			if (WorkoutShaper.IsInExtendedInterval(tick))
				return null;

			return _workoutFileReader.PeakPowerPhaseTarget(WorkoutShaper.TranslateTickToUnextendedWorkoutPosition(tick));
		}

		public ITrainerMode ModeData(int ticks)
		{
			if (WorkoutShaper.IsInExtendedInterval(ticks))
				return null;
			return _workoutFileReader.ModeData(WorkoutShaper.TranslateTickToUnextendedWorkoutPosition(ticks));
		}

		public IWorkoutText Text(int ticks)
		{
			if (WorkoutShaper.IsInExtendedInterval(ticks))
				return WorkoutText.Empty;
			return _workoutFileReader.Text(WorkoutShaper.TranslateTickToUnextendedWorkoutPosition(ticks));
		}

		public void StartWithExistingRideData(IWorkoutRecordData rideFile)
		{
			WorkoutShaper.UpdateCourse(rideFile.CourseData, rideFile.CourseIntervalData, rideFile.ExtendIntervalData);
			_statsTracker.ResetIntervals(WorkoutShaper.CourseIntervalData, _ftp);
			// Intervals are reset from the resumed course before the recorded samples and position
			// are reapplied to them.
			_statsTracker.ResetWorkoutDataAndPosition(rideFile.WorkoutData, _ftp);
			NotifyCourseChanged();

		}

		protected override bool UpdatePositionInternal(int ticks, IWorkoutData[] workoutData)
		{
			return _statsTracker.UpdatePosition(ticks, workoutData, _ftp);
		}

		public void RewindToPosition(IWorkoutData[] workoutData)
		{
			_statsTracker.ResetWorkoutDataAndPosition(workoutData, _ftp);
		}

		public System.Tuple<ICourseData[], ICourseIntervalData[]> GetCourseInformationIfComplete()
		{
			// Returns the file's course even mid-ride, unlike the ramp source, and ignores any
			// course set by a resume.
			return System.Tuple.Create(_workoutFileReader.CourseData(), _workoutFileReader.IntervalData());
		}
	}
}
