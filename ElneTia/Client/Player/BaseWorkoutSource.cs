using System;
using System.Linq;
using System.Reactive.Subjects;
using ElneTia.Client.Domain;
using ElneTia.Client.Extensions;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Services;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;
using ElneTia.Shared.Services.Domain;

namespace ElneTia.Client.Player
{
	public abstract class BaseWorkoutSource<TShaper>
	    where TShaper : BaseWorkoutShaper
	{
		/// <summary>
		/// Ticks are treated as seconds here, so undo stays available for 15 ticks after an
		/// extension.
		/// </summary>
		const int SecondsExtendIntervalCanUndo = 15;

		protected readonly IWorkoutFileReader WorkoutFileReader;
		protected readonly IntervalStatsTracker StatsTracker;
		protected readonly int OriginalFtp;
		protected readonly TShaper WorkoutShaper;

		protected readonly ReplaySubject<WorkoutCourseData> CurrentCourseSubject = new ReplaySubject<WorkoutCourseData>(1);
		readonly BehaviorSubject<bool> _canExtendIntervalSubject = new BehaviorSubject<bool>(false);
		readonly BehaviorSubject<bool> _canUndoExtendIntervalSubject = new BehaviorSubject<bool>(false);
		int _canUndoExtendIntervalUntilTick;

		protected BaseWorkoutSource(IWorkoutFileReader workoutFileReader, IntervalStatsTracker statsTracker, int originalFtp, TShaper workoutShaper)
		{
			WorkoutFileReader = workoutFileReader;
			StatsTracker = statsTracker;
			OriginalFtp = originalFtp;
			WorkoutShaper = workoutShaper;
		}

		public virtual bool IsInWarmup => StatsTracker.IsInWarmup;
		public virtual bool IsInCooldown => StatsTracker.IsInCooldown;
		public string WorkoutName => WorkoutFileReader.Workout.Name;
		public int WorkoutId => WorkoutFileReader.Workout.Id;
		public ClientSupportLevel WorkoutClientSupportLevel => WorkoutFileReader.Workout.ClientSupportLevel;
		public bool WorkoutHasStarted { get; set; }

		public WorkoutCourseData CurrentCourse { get; protected set; }
		public IObservable<WorkoutCourseData> CurrentCourseObservable => CurrentCourseSubject;

		public IIntervalData WorkoutInterval => StatsTracker.WorkoutInterval;
		public IIntervalData CurrentInterval => StatsTracker.CurrentInterval;
		public IIntervalData NextInterval => StatsTracker.NextInterval;
		public IExtendInterval[] ExtendIntervals => WorkoutShaper.ExtendIntervals;
		public IObservable<IIntervalData> WorkoutIntervalDataUpdated => StatsTracker.WorkoutIntervalDataUpdated;
		public IObservable<IIntervalData> CurrentIntervalDataUpdated => StatsTracker.CurrentIntervalDataUpdated;
		public IObservable<IIntervalData> LastCurrentIntervalCompleted => StatsTracker.LastCurrentIntervalCompleted;
		public IObservable<bool> CanExtendInterval => _canExtendIntervalSubject;
		public IObservable<bool> CanUndoExtendInterval => _canUndoExtendIntervalSubject;

		protected abstract bool UpdatePositionInternal(int ticks, IWorkoutData[] workoutData);

		/// <summary>
		/// Feeds watts/rpm data to the processing engine, e.g. for interval stat tracking.
		/// </summary>
		/// <param name="workoutData">
		/// The wattage and RPM information being received from a data source, which may or may not represent
		/// the current tick and be sequential.
		/// </param>
		public virtual void ProcessNext(WorkoutData workoutData)
		{
			StatsTracker.ProcessNext(workoutData);
			UpdateSubjects(workoutData.Ticks, false);
		}

		/// <summary>
		/// This method returns the workout target power percentages for the provided tick, clamped to the bounds
		/// of the current course. This is used to calculate and show the "power bar" on the
		/// "Actual Power" gradiant bar in the player UX.
		/// </summary>
		/// <param name="ticks">Tick to get data for.</param>
		/// <returns>Target power percentage.</returns>
		public double[] TargetPowerPercent(int ticks)
		{
			// Clamps to the course length so a tick past the end reads the last target instead of
			// running off the course data.
			ticks = Math.Max(0, Math.Min(ticks, CurrentCourse.TotalTicks));
			return Services.WorkoutFileReader.TargetPowerPercentForCourseData(ticks, WorkoutShaper.CourseData);
		}

		/// <summary>
		/// Adds an extended interval at the given tick, and returns the newly-added interval (so subscribers can be
		/// kept informed).
		/// </summary>
		/// <param name="ticks">The tick to start the extended interval at.</param>
		/// <param name="durationInSeconds">The duration of the interval, in seconds.</param>
		/// <returns>Returns the Extended Interval that was added</returns>
		public IExtendInterval ExtendCurrentInterval(int ticks, int durationInSeconds, IWorkoutData[] workoutData)
		{
			if (!_canExtendIntervalSubject.Value)
				return null;

			// The extension is inserted at the first course point at or after the tick, not at the
			// tick itself; with no point left, nothing is extended.
			var nextCourseStart = CurrentCourse.CourseData.FirstOrDefault(x => x.Seconds >= ticks);
			if (nextCourseStart == null)
				return null;

			var extendIntervalAction = new ExtendInterval
			{
				Start = nextCourseStart.Seconds,
				Duration = durationInSeconds,
			};

			WorkoutShaper.ExtendInterval(extendIntervalAction);

			// Intervals must be rebuilt from the new course before position and stats are replayed
			// over the ride data.
			StatsTracker.ResetIntervals(WorkoutShaper.CourseIntervalData, OriginalFtp);
			StatsTracker.ResetWorkoutDataAndPosition(workoutData, OriginalFtp);
			NotifyCourseChanged();
			// Passing true opens the undo window from this tick.
			UpdateSubjects(ticks, true);
			return extendIntervalAction;
		}

		public IExtendInterval[] UndoLastExtendInterval(int ticks, IWorkoutData[] workoutData)
		{
			if (!_canUndoExtendIntervalSubject.Value)
				return null;

			var actions = WorkoutShaper.UndoLastExtendInterval(ticks);
			StatsTracker.ResetIntervals(WorkoutShaper.CourseIntervalData, OriginalFtp);
			StatsTracker.ResetWorkoutDataAndPosition(workoutData, OriginalFtp);
			NotifyCourseChanged();
			// Zero means that no undo window is open; UpdateSubjects checks for it.
			_canUndoExtendIntervalUntilTick = 0;
			_canUndoExtendIntervalSubject.OnNext(false);
			return actions;
		}

		/// <summary>
		/// Updates the source so that it knows how far along the workout it should be. This is used both for advancing
		/// positions linearly (going from 0, 1, 2, ... , N) and to jump to a position (where previous state is entirely
		/// rebuilt).
		/// </summary>
		/// <param name="ticks">
		/// The new position of the ride (i.e. in what position should scorecard stats, intervals be calculated)
		/// </param>
		/// <param name="workoutData">
		/// The wattage/RPM information to recalculate metrics against at the new position, e.g. to know what the average
		/// power for the new, smaller interval is.
		/// </param>
		/// <returns>
		/// True if the UI-side data should be modified (i.e. usually an interval rollover), or false if not (e.g.
		/// tick before and tick now are in the same interval).
		/// If it's false, then everything from this point on, including no invocation of e.g. CurrentCourseObservable,
		/// is either a no-op or completely thread-safe.
		/// </returns>
		public bool UpdatePosition(int ticks, IWorkoutData[] workoutData)
		{
			var result = UpdatePositionInternal(ticks, workoutData);
			UpdateSubjects(ticks, false);
			return result;
		}

		protected void NotifyCourseChanged()
		{
			CurrentCourse = new WorkoutCourseData(WorkoutShaper.CourseData);
			CurrentCourseSubject.OnNext(CurrentCourse);
		}

		void UpdateSubjects(int ticks, bool extendingInterval)
		{
			// Extending is offered only in warmup or cooldown, and only after the workout has
			// started.
			if (WorkoutHasStarted && (IsInWarmup || IsInCooldown))
			{
				_canExtendIntervalSubject.OnNext(true);
			}
			else
			{
				_canExtendIntervalSubject.OnNext(false);
			}

			if (extendingInterval)
			{
				_canUndoExtendIntervalSubject.OnNext(true);
				_canUndoExtendIntervalUntilTick = ticks + SecondsExtendIntervalCanUndo;
			}
			else if (_canUndoExtendIntervalUntilTick != 0 && ticks > _canUndoExtendIntervalUntilTick)
			{
				_canUndoExtendIntervalUntilTick = 0;
				_canUndoExtendIntervalSubject.OnNext(false);
			}
		}
	}
}
