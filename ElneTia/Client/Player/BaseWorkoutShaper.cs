using System.Collections.Generic;
using System.Linq;
using ElneTia.Client.Extensions;
using ElneTia.Client.Services;
using ElneTia.Interfaces;

namespace ElneTia.Client.Player
{
	public abstract class BaseWorkoutShaper
	{
		public IExtendInterval[] ExtendIntervals
		{
			get
			{
				lock (_syncRoot)
				{
					return _extendIntervals.ToArray();
				}
			}
		}

		readonly object _syncRoot = new object();
		readonly List<IExtendInterval> _extendIntervals = new List<IExtendInterval>();

		// Public, rather than get-only, as it needs to be set externally in testing.
		public List<ICourseData> CourseData;
		public List<ICourseIntervalData> CourseIntervalData;

		protected BaseWorkoutShaper(IEnumerable<ICourseData> courseData, IEnumerable<ICourseIntervalData> courseIntervalData)
		{
			CourseData = courseData.ToList();
			CourseIntervalData = courseIntervalData.ToList();
		}

		public void ExtendInterval(IExtendInterval extendInterval)
		{
			if (extendInterval == null)
				return;

			lock (_syncRoot)
			{
				// The extension is recorded before the course is regenerated, so the undo list
				// holds it even though the course fields are swapped outside the lock.
				_extendIntervals.Add(extendInterval);
			}

			CourseData = extendInterval.GenerateNewCourseData(CourseData);
			CourseIntervalData = extendInterval.GenerateNewCourseIntervalData(CourseIntervalData);
		}

		/// <summary>
		/// Removes the most-recently added workout extension (i.e. "leftover ride time"), and returns the actions
		/// undertaken so that subscribers can be informed what's changed. Up to two actions will be returned: one
		/// to restore the leftover ride time, and possibly one to modify the extend we just removed if it extends
		/// a ride beyond the current tick.
		/// </summary>
		/// <param name="ticks">The current duration of the ride.</param>
		/// <returns>
		/// Actions undertaken to revert the workout to its previous state. May be <see langword="null" /> if there
		/// is no extension to undo.
		/// </returns>
		public IExtendInterval[] UndoLastExtendInterval(int ticks)
		{
			IExtendInterval undoExtendInterval;
			lock (_syncRoot)
			{
				undoExtendInterval = _extendIntervals.LastOrDefault();
				if (undoExtendInterval == null)
					return null;
				_extendIntervals.Remove(undoExtendInterval);
			}

			// The undo action removes the whole extension that was added.
			var undoAction = new Domain.ExtendInterval
			{
				Start = undoExtendInterval.Start,
				Duration = undoExtendInterval.Duration,
				Undo = true,
			};

			CourseData = undoAction.GenerateNewCourseData(CourseData);
			CourseIntervalData = undoAction.GenerateNewCourseIntervalData(CourseIntervalData);

			// If the ride is already past the extension's start, the time ridden inside it is
			// re-added as a shorter extension. For example, start 100, ticks 108: the extension is
			// replaced by one of 8 seconds.
			if (ticks > undoExtendInterval.Start)
			{
				var modifyAction = new Domain.ExtendInterval
				{
					Start = undoExtendInterval.Start,
					Duration = ticks - undoExtendInterval.Start,
				};

				CourseData = modifyAction.GenerateNewCourseData(CourseData);
				CourseIntervalData = modifyAction.GenerateNewCourseIntervalData(CourseIntervalData);

				return new IExtendInterval[] { undoAction, modifyAction };
			}

			return new IExtendInterval[] { undoAction };
		}

		/// <summary>
		/// This method determines if a given tick value is part of previously added extended interval.
		/// </summary>
		/// <param name="ticks">A tick value.</param>
		/// <returns>A boolean value flagging whether an extended interval exists at the given tick value.</returns>
		public bool IsInExtendedInterval(int ticks)
		{
			lock (_syncRoot)
			{
				// End is exclusive: an extension with start 100 and duration 30 covers ticks 100
				// to 129.
				return _extendIntervals.Where(x => x != null)
					.Select(x => new { x.Start, end = x.Start + x.Duration })
					.Any(x => ticks >= x.Start && ticks < x.end);
			}
		}

		public int TranslateTickToUnextendedWorkoutPosition(int tick)
		{
			lock (_syncRoot)
			{
				// Finds the sum of all intervals that have extended through the given tick so we can subtract it from the given tick.
				var shaperInterval = _extendIntervals.Where(x => x != null && x.Start + x.Duration <= tick).Sum(x => x.Duration);
				return tick - shaperInterval;
			}
		}

		protected void ResetExtendIntervals(IEnumerable<IExtendInterval> extendIntervals)
		{
			lock (_syncRoot)
			{
				_extendIntervals.Clear();
				_extendIntervals.AddRange(extendIntervals.Where(x => x != null));
			}
		}
	}
}
