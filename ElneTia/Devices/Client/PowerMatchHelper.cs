/*
 * Computes a watt offset that moves the rider's power toward a target, adjusting it gradually from
 * recent differences between target and measured watts. GetOffset is called once per sample. It
 * records target minus watts unless the sample is at or below 20 W, the target changed by more
 * than MaxStepSize, or the watts jumped more than 15 from the previous sample. Every sixth
 * accepted sample, the offset moves by half the average recorded difference, capped at
 * MaxStepSize. An offset set during an active interval (target at 70 percent or more) is
 * remembered and restored when the next active interval begins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Devices.Client
{
	[Preserve(AllMembers = true)]
	public class PowerMatchHelper : IPowerMatchHelper
	{
		private readonly ISystemInfoProvider _systemInfoProvider;

		private readonly FileLogWriter _logger;

		public const double ActiveIntervalPowerPercent = 70.0;

		public const int MinimumWatts = 20;

		public const int OffsetAdjustmentPeriod = 6;

		public const int ThrowOutDifference = 15;

		public int MaxStepSize = 5;

		public int SmoothingPeriod = 10;

		public const int TargetWattageAdjustmentPeriod = 5;

		public const double Version = 2.1;

		private int _minimumWattCount = 0;

		private readonly IList<int> _differenceHistory = new List<int>();

		private int _count = 0;

		private int _offset = 0;

		private int _previousTarget;

		private int _previousWatts;

		private bool _isActive = false;

		private int? _lastActivePowerOffset;

		private bool _logOnce;

		/// <summary>
		/// Each assignment made while _isActive also stores the value in _lastActivePowerOffset,
		/// including a zero from Reset or from the low-watt path.
		/// </summary>
		private int Offset
		{
			get
			{
				return _offset;
			}
			set
			{
				Log($"Offset changing from {_offset} to {value}");
				_offset = value;
				if (_isActive)
				{
					_lastActivePowerOffset = _offset;
				}
			}
		}

		public PowerMatchHelper(IFileLogger logger, ISystemInfoProvider systemInfoProvider)
		{
			_logger = new FileLogWriter(logger, GetType());
			_systemInfoProvider = systemInfoProvider;
			_logger.WriteLine($"Using version {2.1}");
		}

		/// <summary>
		/// Example: an average difference of 12 gives a step of 6, which is capped to MaxStepSize
		/// 5, so Offset rises by 5. An average of -3 gives -1.5, which Math.Round's default to-even
		/// rounding turns into -2.
		/// </summary>
		private void CalculateNewOffset()
		{
			if (_differenceHistory.Count >= 1 && _count % 6 == 0)
			{
				double step = Math.Round(_differenceHistory.Average() / 2.0, 0);
				if (Math.Abs(step) > MaxStepSize)
				{
					if (step >= 0.0)
					{
						step = MaxStepSize;
					}
					else
					{
						step = MaxStepSize * -1;
					}
				}
				Offset += (int)step;
			}
		}

		public int GetOffset(int watts, int targetWatts, double targetPercent)
		{
			if (!_logOnce)
			{
				_logOnce = true;
				Log($"Using version {2.1}", true);
			}
			return GetOffsetNew(watts, targetWatts, targetPercent);
		}

		public int GetOffsetNew(int watts, int targetWatts, double targetPercent)
		{
			// Five consecutive samples at or below 20 W reset an offset of magnitude 15 or more
			// back to 0; smaller offsets are kept.
			if (watts <= 20)
			{
				Log($"Mininum Watts - Watts:{watts}, MinWattCount:{_minimumWattCount}");
				ResetHistory();
				_minimumWattCount++;
				if (_minimumWattCount >= 5 && Math.Abs(Offset) >= 15)
				{
					Offset = 0;
				}
				return Offset;
			}
			_minimumWattCount = 0;
			// When an active interval starts and an offset is remembered, it is restored, the
			// history is cleared and this sample is skipped.
			if (targetPercent >= 70.0 && !_isActive)
			{
				_isActive = true;
				if (_lastActivePowerOffset.HasValue)
				{
					Log($"Setting power match to last active offset: {_lastActivePowerOffset.Value}", true);
					ResetHistory();
					Offset = _lastActivePowerOffset.Value;
					return Offset;
				}
				Log("First Active Interval Detected");
			}
			if (targetPercent < 70.0 && _isActive)
			{
				Log("Rest Interval Detected", true);
				_isActive = false;
			}
			// A zero _previousTarget means no target has been accepted yet, so the first target is
			// never treated as a jump.
			if (_previousTarget != 0 && Math.Abs(targetWatts - _previousTarget) > MaxStepSize)
			{
				Log($"Ignoring change in target watts '{Math.Abs(targetWatts - _previousTarget)}'");
				_previousTarget = targetWatts;
				ResetHistory();
				return Offset;
			}
			// _previousWatts starts at 0 and watts must be above 20 to reach this point, so the
			// first sample after construction is always dropped here. Unlike a target jump, this
			// case does not clear the history.
			if (Math.Abs(watts - _previousWatts) > 15)
			{
				Log($"Ignoring watt difference of '{Math.Abs(watts - _previousWatts)}'");
				_previousWatts = watts;
				return Offset;
			}
			_previousTarget = targetWatts;
			_previousWatts = watts;
			IncrementDifferenceHistory(targetWatts - watts);
			_count++;
			CalculateNewOffset();
			return Offset;
		}

		/// <summary>
		/// This runs before _count is incremented, so the first five samples after a history reset
		/// are not recorded and the sixth is. The list keeps only the newest SmoothingPeriod
		/// values.
		/// </summary>
		private void IncrementDifferenceHistory(int value)
		{
			if (_count >= 5)
			{
				_differenceHistory.Add(value);
				while (_differenceHistory.Count > SmoothingPeriod)
				{
					_differenceHistory.RemoveAt(0);
				}
			}
		}

		/// <summary>
		/// Only messages with logAlways set are written; all others are discarded.
		/// </summary>
		private void Log(string message, bool logAlways = false)
		{
			if (logAlways)
			{
				_logger.WriteLine(message);
			}
		}

		/// <summary>
		/// Leaves _isActive, the previous target and watts, and the remembered active offset
		/// untouched, except that the remembered offset becomes 0 if active.
		/// </summary>
		public void Reset()
		{
			Log("RESET", true);
			ResetHistory();
			_minimumWattCount = 0;
			Offset = 0;
		}

		private void ResetHistory()
		{
			_count = 0;
			_differenceHistory.Clear();
		}
	}
}
