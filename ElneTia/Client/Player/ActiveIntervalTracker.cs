using System.Collections.Generic;
using System.Linq;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Extensions;

namespace ElneTia.Client.Player
{
	/// <summary>
	/// This class serves as a direct transcription of the algorithm used in old-school GetPlayerData which was being
	/// used to power the All Out player. Its purpose is to direct clients on which interval is currently in play; it
	/// also can update that position as and when needed (if the workout is extended between GetPlayerData ticks). The
	/// implementation is extremely ugly-looking and likely could use a good rework, however the existing algorithm results
	/// in all intervals (including fake intervals) order-agnostically matching expectations as do current/next interval
	/// logic.
	/// </summary>
	public class ActiveIntervalTracker
	{
		IIntervalData[] _intervals;
		IIntervalData[] _warmupIntervals;
		IIntervalData[] _cooldownIntervals;

		public IIntervalData WorkoutInterval { get; private set; }
		public IIntervalData CurrentInterval { get; private set; }
		public IIntervalData NextInterval { get; private set; }
		public IIntervalData[] WarmupIntervals => _warmupIntervals;
		public IIntervalData[] CooldownIntervals => _cooldownIntervals;

		public void Initialize(IEnumerable<IIntervalData> intervals)
		{
			// Sorting by start then by descending end puts an enclosing interval ahead of the ones
			// it contains when they share a start, so the workout interval comes before the first
			// real interval at the same start.
			_intervals = intervals.OrderBy(x => x.Start).ThenByDescending(x => x.End).ToArray();
			WorkoutInterval = _intervals.First(i => i.IsWorkoutInterval());
			RefreshWarmupCooldownIntervals();
			CurrentInterval = null;
			NextInterval = null;
			UpdatePosition(0);
		}

		void RefreshWarmupCooldownIntervals()
		{
			// Warmup is the run of fake intervals right after the leading workout interval; a real
			// interval first yields no warmup.
			_warmupIntervals = _intervals.SkipWhile(x => x.IsWorkoutInterval()).TakeWhile(x => x.IsFake).ToArray();
			// Cooldown is the trailing run of fake intervals at the end of the sorted list; if the
			// last interval is real, there is none.
			_cooldownIntervals = _intervals.Reverse().TakeWhile(x => x.IsFake).Reverse().ToArray();
		}

		public void AddInterval(IIntervalData interval)
		{
			_intervals = _intervals.Concat(new[] { interval })
				.OrderBy(x => x.Start)
				.ThenByDescending(x => x.End)
				.ToArray();
			RefreshWarmupCooldownIntervals();
		}

		public void UpdatePosition(int tick)
		{
			// A full rescan is needed when the next interval has already ended, on first use, or
			// when the tick moved backwards before the current interval.
			if (NextInterval != null && tick >= NextInterval.End
				|| CurrentInterval == null
				|| tick < CurrentInterval.Start)
			{
				// Half-open match first, so a tick on a boundary belongs to the interval starting
				// there rather than the one ending there.
				CurrentInterval = _intervals.FirstOrDefault(x => !x.IsWorkoutInterval() && x.Start <= tick && x.End > tick);

				if (CurrentInterval == null)
				{
					// Falls back to an inclusive end so the final tick of the last interval still
					// has a current interval.
					CurrentInterval = _intervals.FirstOrDefault(x => !x.IsWorkoutInterval() && x.Start <= tick && x.End >= tick);
				}

				// With no current interval, the next one is searched from the tick itself.
				NextInterval = _intervals.FirstOrDefault(x => !x.IsWorkoutInterval() && x.Start >= (CurrentInterval?.End ?? tick));
				return;
			}

			if (tick < CurrentInterval.End
				|| NextInterval == null)
			{
				return;
			}

			// Steps forward by just one interval; a jump of several intervals is caught by the
			// rescan branch on a later call.
			CurrentInterval = NextInterval;
			NextInterval = _intervals.FirstOrDefault(x => !x.IsWorkoutInterval() && x.Start >= CurrentInterval.End);
		}
	}
}
