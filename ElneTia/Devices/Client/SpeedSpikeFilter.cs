/*
 * Caps a speed reading at the recent average when it exceeds that average by more than 10%, once
 * ten readings are held. Filter takes a lock and passes each update to SpeedIsValid, which
 * regenerates the update through DeviceController, adds it to a rolling window and stamps the
 * scheduler time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Devices.Client
{
	[Preserve(AllMembers = true)]
	public class SpeedSpikeFilter : ISpeedSpikeFilter
	{
		public const int FilterCheckIntervalMaximumMs = 2500;

		public const int FilterSpeedHistoryValueCount = 10;

		private readonly IDeviceScheduler _deviceScheduler;

		private TimeSpan _lastSpeedDeviceUpdate = TimeSpan.Zero;

		private readonly IList<double?> _speedWindow = new List<double?>(10);

		public SpeedSpikeFilter(IDeviceScheduler deviceScheduler)
		{
			_deviceScheduler = deviceScheduler;
		}

		private IDeviceUpdate<ISpeedDevice, double?> SpeedIsValid(IDeviceUpdate<ISpeedDevice, double?> speedUpdate)
		{
			double? value = speedUpdate.Value;
			if (!value.HasValue)
			{
				return speedUpdate;
			}
			// Later steps use this regenerated update. A null value from it returns before the
			// window or timestamp change.
			IDeviceUpdate<ISpeedDevice, double?> deviceUpdate = DeviceController.GenerateSpeedUpdate(speedUpdate.Device, speedUpdate.Value);
			if (!deviceUpdate.Value.HasValue)
			{
				return deviceUpdate;
			}
			_speedWindow.Add(deviceUpdate.Value);
			// Below ten readings, updates pass unfiltered but the timestamp is still recorded.
			if (_speedWindow.Count < 10)
			{
				_lastSpeedDeviceUpdate = TimeSpan.FromTicks(_deviceScheduler.Now.Ticks);
				return deviceUpdate;
			}
			TimeSpan timeSpan = TimeSpan.FromTicks(_deviceScheduler.Now.Ticks);
			// The check runs only when the previous reading is under 2500 ms old. After a longer
			// gap the value passes through unchanged.
			if ((timeSpan - _lastSpeedDeviceUpdate).TotalMilliseconds < 2500.0 || _lastSpeedDeviceUpdate == TimeSpan.Zero)
			{
				// The test uses the incoming value, not the regenerated one. Speeds of 10 or less
				// are never capped.
				if (value.Value > 10.0)
				{
					double? averageSpeed = CalculateAverageSpeed();
					// E.g. ten readings of 20 plus a new 25 average 20.5, so the threshold is
					// 22.55 and 25 is replaced by 20.5.
					if (averageSpeed.HasValue && value > averageSpeed * 1.1)
					{
						deviceUpdate = DeviceController.GenerateSpeedUpdate(speedUpdate.Device, averageSpeed);
					}
				}
			}
			// Trimmed after the check, so the average includes the current reading over up to 11
			// values.
			if (_speedWindow.Count > 10)
			{
				_speedWindow.RemoveAt(0);
			}
			_lastSpeedDeviceUpdate = timeSpan;
			return deviceUpdate;
		}

		private double? CalculateAverageSpeed()
		{
			if (!_speedWindow.Last().HasValue)
			{
				return null;
			}
			// Null entries count as 0 in the mean.
			return Math.Round(_speedWindow.Average((double? i) => i ?? 0.0), 1);
		}

		IDeviceUpdate<ISpeedDevice, double?> ISpeedSpikeFilter.Filter(IDeviceUpdate<ISpeedDevice, double?> speedUpdate)
		{
			// Callers are serialized because the window and timestamp are shared state.
			lock (_speedWindow)
			{
				return SpeedIsValid(speedUpdate);
			}
		}
	}
}
