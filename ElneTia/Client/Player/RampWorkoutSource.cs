/*
 * Adapts the growing ramp test profile from RampWorkoutShaper into a workout source. Each position
 * update or processed sample first extends the profile ahead of the tick, feeds the new step
 * intervals to the stats tracker and announces the course change. TrimWorkoutForCooldown swaps the
 * open ramp for a cooldown and resets the tracker. Course information is offered only once that
 * cooldown exists, and rewind or resume throws.
 */
using System;
using System.Linq;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Interfaces;
using ElneTia.Model;
using ElneTia.Shared.Services.Domain;
using ElneTia.Shared.Services.Services;

namespace ElneTia.Client.Player
{
	public class RampWorkoutSource : BaseWorkoutSource<RampWorkoutShaper>, IWorkoutSource
	{
		private readonly int _offsetOfCooldownWorkoutText;
		private readonly int _currentFtp;
		private int? _cooldownStartPosition;

		/// <summary>
		/// Built fresh on each access; both values are the original FTP, as the constructor sets
		/// _currentFtp to it.
		/// </summary>
		FtpPolicy FtpFor => new FtpPolicy(OriginalFtp, _currentFtp);

		public RampWorkoutSource(IWorkoutFileReader workoutFileReader, IntervalStatsTracker statsTracker, int originalFtp) : base(workoutFileReader, statsTracker, originalFtp, new RampWorkoutShaper())
		{
			_currentFtp = originalFtp;
			_offsetOfCooldownWorkoutText = workoutFileReader.RampTestCooldownTextStart;

			NotifyCourseChanged();
			StatsTracker.ResetIntervals(WorkoutShaper.CourseIntervalDatas, FtpFor.IntervalProcessing());
		}

		public bool IsFreeRide => false;
		public override bool IsInWarmup => false;
		public override bool IsInCooldown => StatsTracker.CurrentInterval.Name == "Cooldown";

		public PeakPowerPhaseTarget PeakPowerPhaseTarget(int tick) => null;

		public ITrainerMode ModeData(int ticks) => null;
		public IWorkoutText Text(int ticks)
		{
			if (WorkoutShaper.IsInExtendedInterval(ticks))
				return WorkoutText.Empty;

			var chopFreeTicks = WorkoutShaper.TranslateTickToUnextendedWorkoutPosition(ticks);
			// After the cooldown starts, ticks are shifted so the cooldown start maps to the
			// cooldown text offset. Example: offset 1000 and cooldown at 900 make tick 930 read
			// text at 1030.
			if (_cooldownStartPosition.HasValue && chopFreeTicks >= _cooldownStartPosition)
				return WorkoutFileReader.Text(chopFreeTicks + _offsetOfCooldownWorkoutText - _cooldownStartPosition.Value);

			// Before any cooldown, text at or past the offset is hidden.
			return chopFreeTicks < _offsetOfCooldownWorkoutText
				? WorkoutFileReader.Text(chopFreeTicks)
				: WorkoutText.Empty;
		}

		public override void ProcessNext(WorkoutData workoutData)
		{
			EnsureFutureCourseAvailable(workoutData.Ticks);

			base.ProcessNext(workoutData);
		}

		protected override bool UpdatePositionInternal(int ticks, IWorkoutData[] workoutData)
		{
			EnsureFutureCourseAvailable(ticks);
			return StatsTracker.UpdatePosition(ticks, workoutData, FtpFor.IntervalProcessing());
		}

		public void RewindToPosition(IWorkoutData[] workoutData)
		{
			throw new Exception("Rewind attempted during ramp test, this is not supported.");
		}

		public void StartWithExistingRideData(IWorkoutRecordData rideFile)
		{
			throw new Exception("Resume attempted during ramp test, this is not supported.");
		}

		public Tuple<ICourseData[], ICourseIntervalData[]> GetCourseInformationIfComplete()
		{
			if (!_cooldownStartPosition.HasValue)
				return null;

			return Tuple.Create(WorkoutShaper.CourseDatas.ToArray(), WorkoutShaper.CourseIntervalDatas.ToArray());
		}

		private void EnsureFutureCourseAvailable(int currentTick)
		{
			if (WorkoutShaper.EnsureRampStepsPastTick(currentTick, newCourseInterval =>
			{
				StatsTracker.AddInterval(newCourseInterval, FtpFor.IntervalProcessing());
			}))
				NotifyCourseChanged();
		}

		public void TrimWorkoutForCooldown(int tick, int currentFtp, IWorkoutData[] workoutData)
		{
			// Only the first call succeeds; the shaper returns false afterwards, so the cooldown
			// start position is set once.
			if (WorkoutShaper.TrimWorkoutForCooldown(tick, OriginalFtp, currentFtp))
			{
				_cooldownStartPosition = tick;
				StatsTracker.ResetIntervals(WorkoutShaper.CourseIntervalDatas, FtpFor.IntervalProcessing());
				StatsTracker.ResetWorkoutDataAndPosition(workoutData, FtpFor.IntervalProcessing());
				NotifyCourseChanged();
			}
		}

	}
}
