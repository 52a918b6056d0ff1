/*
 * Keeps running stats for the whole-workout interval and for the interval currently in play, and
 * uses an ActiveIntervalTracker to decide which interval is current. ResetIntervals has to run
 * first, because it sets up the tracker at tick 0 and creates both processors, which the
 * Data-backed properties and ProcessNext then read. UpdatePosition moves the tracker and, when the
 * current interval changes, rebuilds that interval's stats by replaying the supplied data.
 * ResetWorkoutDataAndPosition rebuilds both processors after the set of intervals changes.
 * Subscribers hear of changes through three subjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Domain;

namespace ElneTia.Client.Player
{
	public class IntervalStatsTracker
	{
		readonly ActiveIntervalTracker _intervalTracker;
		/// <summary>
		/// These are replaced, not changed, whenever the intervals or the position are reset, so
		/// each processor only ever holds stats for one interval.
		/// </summary>
		IndividualIntervalProcessor _workoutIntervalStats;
		IndividualIntervalProcessor _currentIntervalStats;

		readonly Subject<IIntervalData> _workoutIntervalDataUpdatedSubject = new Subject<IIntervalData>();
		readonly Subject<IIntervalData> _currentIntervalDataUpdatedSubject = new Subject<IIntervalData>();
		readonly Subject<IIntervalData> _lastCurrentIntervalCompletedSubject = new Subject<IIntervalData>();

		public IntervalStatsTracker(ActiveIntervalTracker activeIntervalTracker)
		{
			_intervalTracker = activeIntervalTracker;
		}

		public IIntervalData WorkoutInterval => _workoutIntervalStats.Data;
		public IIntervalData CurrentInterval => _currentIntervalStats.Data;
		public IIntervalData NextInterval => _intervalTracker.NextInterval;
		/// <summary>
		/// This is a reference check against the tracker's arrays, so it is false while no interval
		/// is current.
		/// </summary>
		public bool IsInWarmup => _intervalTracker.WarmupIntervals.Contains(_intervalTracker.CurrentInterval);
		public bool IsInCooldown => _intervalTracker.CooldownIntervals.Contains(_intervalTracker.CurrentInterval);

		public IObservable<IIntervalData> WorkoutIntervalDataUpdated => _workoutIntervalDataUpdatedSubject;
		public IObservable<IIntervalData> CurrentIntervalDataUpdated => _currentIntervalDataUpdatedSubject;
		public IObservable<IIntervalData> LastCurrentIntervalCompleted => _lastCurrentIntervalCompletedSubject;

		public void ResetIntervals(IEnumerable<ICourseIntervalData> intervalDatas, int intervalProcessingFtp)
		{
			// Initialize sorts the intervals and places the tracker at tick 0, so the processors
			// created next begin on the tick-0 current interval.
			_intervalTracker.Initialize(intervalDatas.Select(x => IntervalData.From(x, intervalProcessingFtp)).ToArray());
			_currentIntervalStats = new IndividualIntervalProcessor(_intervalTracker.CurrentInterval, intervalProcessingFtp);
			_workoutIntervalStats = new IndividualIntervalProcessor(_intervalTracker.WorkoutInterval, intervalProcessingFtp);
		}

		public void AddInterval(ICourseIntervalData interval, int intervalProcessingFtp)
		{
			// This only inserts into the tracker's list; the position and both processors stay as
			// they are until the next update or reset.
			_intervalTracker.AddInterval(IntervalData.From(interval, intervalProcessingFtp));
		}

		/// <summary>
		/// Feeds the given data to the workout and current interval stats, notifying subscribers of whichever was updated.
		/// </summary>
		public void ProcessNext(WorkoutData workoutData)
		{
			// Each processor checks the sample against its own interval's range, so one sample can
			// notify both subjects, one of them or neither.
			if (_workoutIntervalStats.ProcessNextIfInRange(workoutData))
			{
				_workoutIntervalDataUpdatedSubject.OnNext(_workoutIntervalStats.Data);
			}

			if (_currentIntervalStats.ProcessNextIfInRange(workoutData))
			{
				_currentIntervalDataUpdatedSubject.OnNext(_currentIntervalStats.Data);
			}
		}

		public bool UpdatePosition(int ticks, IWorkoutData[] workoutData, int intervalProcessingFtp)
		{
			var oldCurrentInterval = _intervalTracker.CurrentInterval;
			_intervalTracker.UpdatePosition(ticks);

			if (oldCurrentInterval != _intervalTracker.CurrentInterval)
			{
				// Completion is reported only when the new tick lands exactly on the old end; if
				// the position jumps past it or moves backwards, stats are rebuilt but nothing is
				// published here.
				if (ticks == oldCurrentInterval.End)
				{
					_lastCurrentIntervalCompletedSubject.OnNext(oldCurrentInterval);
				}

				// The new interval's stats are rebuilt from the full data history rather than
				// carried over.
				ResetCurrentIntervalTracking(workoutData, intervalProcessingFtp);

				return true;
			}

			return false;
		}

		public void ResetWorkoutDataAndPosition(IEnumerable<IWorkoutData> workoutDatas, int intervalProcessingFtp)
		{
			// With no data the tracker is placed at tick 0; otherwise it goes to the last sample's
			// tick.
			_intervalTracker.UpdatePosition(workoutDatas.LastOrDefault()?.Ticks ?? 0);
			ResetWorkoutIntervalTracking(workoutDatas, intervalProcessingFtp);
			ResetCurrentIntervalTracking(workoutDatas, intervalProcessingFtp);
		}

		void ResetWorkoutIntervalTracking(IEnumerable<IWorkoutData> workoutData, int ftp)
		{
			_workoutIntervalStats = new IndividualIntervalProcessor(_intervalTracker.WorkoutInterval, ftp);

			foreach (var x in workoutData)
			{
				_workoutIntervalStats.ProcessNextIfInRange(x);
			}

			// This is published even when no sample fell in range, so subscribers always receive
			// the rebuilt state.
			_workoutIntervalDataUpdatedSubject.OnNext(_workoutIntervalStats.Data);
		}

		void ResetCurrentIntervalTracking(IEnumerable<IWorkoutData> workoutData, int ftp)
		{
			_currentIntervalStats = new IndividualIntervalProcessor(_intervalTracker.CurrentInterval, ftp);

			foreach (var x in workoutData)
			{
				_currentIntervalStats.ProcessNextIfInRange(x);
			}

			_currentIntervalDataUpdatedSubject.OnNext(_currentIntervalStats.Data);
		}
	}
}
