/*
 * Drives a scrub tracker over a workout plot. After Initialize stores its collaborators and
 * subscribes to six pointer and touch events, each enter, move, touch start or drag looks up the
 * tick nearest the pointer. It then fills the tracker with elapsed time, the length of the
 * interval containing that tick, the target percent and the matching watts. Leaving the plot or
 * ending a touch hides the tracker. Dispose detaches the same six handlers, so Initialize must run
 * before Dispose.
 */
using JetBrains.Annotations;
using OxyPlot;
using System;
using System.Linq;
using System.Reactive.Disposables;
using ElneTia.Client.Interfaces;
using ElneTia.Shared.Services.Extensions;

namespace ElneTia.Client.Plots
{
	public class WorkoutDetailsScrubLogic : IDisposable
	{
		/// <summary>
		/// The colons are escaped for TimeSpan custom formatting; hh shows only the hours within a
		/// day, so a day or more is not shown.
		/// </summary>
		const string TimeFormat = @"hh\:mm\:ss";

		IWorkoutFileReader _fileReader;
		IPlotTouch _plotViewModel;
		IWorkoutDetailsPlotTouchTracker _tracker;
		Func<int> _getCurrentMemberFtp;
		bool _isDisposed;
	    
		public void Initialize(
			[NotNull] IPlotTouch plotViewModel,
			[NotNull] Func<int> getCurrentMemberFtp,
			[NotNull] IWorkoutDetailsPlotTouchTracker tracker,
			[NotNull] IWorkoutFileReader fileReader
		)
		{
			_plotViewModel = plotViewModel ?? throw new ArgumentNullException(nameof(plotViewModel));
			_getCurrentMemberFtp = getCurrentMemberFtp ?? throw new ArgumentNullException(nameof(getCurrentMemberFtp));
			_tracker = tracker ?? throw new ArgumentNullException(nameof(tracker));
			_fileReader = fileReader ?? throw new ArgumentNullException(nameof(fileReader));

			_plotViewModel.PlotModelTouchStarted += OnTouchStarted;
			_plotViewModel.PlotModelTouchDelta += OnTouchDelta;
			_plotViewModel.PlotModelTouchCompleted += OnTouchCompleted;
			_plotViewModel.PlotModelMouseEnter += OnMouseEnter;
			_plotViewModel.PlotModelMouseMove += OnMouseMove;
			_plotViewModel.PlotModelMouseLeave += OnMouseLeave;
		}

		void OnMouseLeave(object sender, OxyMouseEventArgs e)
		{
			_tracker.Hide();
		}

		void OnMouseMove(object sender, OxyMouseEventArgs e)
		{
			RefreshTrackerForTouchAt(e.Position);
		}

		void OnMouseEnter(object sender, OxyMouseEventArgs e)
		{
			RefreshTrackerForTouchAt(e.Position);
		}

		void OnTouchStarted(object sender, OxyTouchEventArgs e)
		{
			RefreshTrackerForTouchAt(e.Position);
		}

		void OnTouchDelta(object sender, OxyTouchEventArgs e)
		{
			RefreshTrackerForTouchAt(e.Position);
		}

		void OnTouchCompleted(object sender, OxyTouchEventArgs e)
		{
			_tracker.Hide();
		}

		void RefreshTrackerForTouchAt(ScreenPoint touchPoint)
		{
			// The tracker is shown before the lookup, so if no tick is found it stays visible with
			// its previous values.
			_tracker.Show();
            
			NearestTickResult touchedTick = _plotViewModel.GetTickNearestTo(touchPoint);
			if (touchedTick == null) { return; }

			_tracker.UpdatePositionForTouchedTick(touchedTick);
            
			TimeSpan time = TimeSpan.FromSeconds(touchedTick.Tick);
			// Among the non-workout intervals covering the tick, the earliest start wins, and ties
			// go to the latest end; for example, at tick 120, [0,600) beats [0,300), which gives
			// 00:10:00.
			var interval = _fileReader.IntervalData()
				.Where(x => IsTickContainedByInterval(touchedTick.Tick, x))
				.OrderBy(x => x.Start).ThenByDescending(x => x.End)
				.FirstOrDefault();
            
			_tracker.Time = time.ToString(TimeFormat);
			_tracker.IntervalDuration = (interval == null ? TimeSpan.Zero : TimeSpan.FromSeconds(interval.End - interval.Start))
				.ToString(TimeFormat);

			double targetFtp = _fileReader.TargetPowerPercent(touchedTick.Tick).Max();
			_tracker.TargetFtpPercent = $"{targetFtp:N0}%";
			// Scales the member's FTP by the percent; for example, FTP 250 at 80 gives "200
			// Watts".
			_tracker.TargetWatts = $"{(_getCurrentMemberFtp() * targetFtp / 100):N0} Watts";
		}

		/// <summary>
		/// End is exclusive, except for an interval ending exactly at TotalTicks; for example, with
		/// 1800 total ticks, [1500,1800] still matches tick 1800.
		/// </summary>
		bool IsTickContainedByInterval(int ticks, ElneTia.Interfaces.ICourseIntervalData interval)
		{
			return !interval.IsWorkoutInterval()
			       && interval.Start <= ticks
			       && (interval.End > ticks || interval.End == ticks && interval.End == _fileReader.TotalTicks);
		}

		public void Dispose()
		{
			// The flag makes later calls do nothing.
			if (!_isDisposed)
			{
				_isDisposed = true;
				_plotViewModel.PlotModelTouchStarted -= OnTouchStarted;
				_plotViewModel.PlotModelTouchDelta -= OnTouchDelta;
				_plotViewModel.PlotModelTouchCompleted -= OnTouchCompleted;
				_plotViewModel.PlotModelMouseEnter -= OnMouseEnter;
				_plotViewModel.PlotModelMouseMove -= OnMouseMove;
				_plotViewModel.PlotModelMouseLeave -= OnMouseLeave;
			}
		}
	}
}
