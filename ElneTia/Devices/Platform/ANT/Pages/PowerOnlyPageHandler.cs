/*
 * Decodes power-only pages (0x10) and reports power, cadence and right-pedal balance through the
 * callbacks given at construction. The event counter in byte 1 is compared with the previous
 * page's value. If it has not advanced for three seconds, power and cadence are reported as 0
 * instead of the broadcast values.
 */
using System;
using ElneTia.Devices.Extensions;
using ElneTia.Devices.Platform.ANT.Handlers;

namespace ElneTia.Devices.Platform.ANT.Pages
{
	public class PowerOnlyPageHandler : IPageHandler
	{
		public PowerOnlyPageHandler(
			Action<int?> cadenceCallback,
			Action<int?> powerCallback,
			Action<double?> rightBalanceCallback
		)
		{
			_cadenceCallback = cadenceCallback;
			_powerCallback = powerCallback;
			_rightBalanceCallback = rightBalanceCallback;
		}

		private readonly Action<int?> _cadenceCallback;
		private readonly Action<int?> _powerCallback;
		private readonly Action<double?> _rightBalanceCallback;

		private byte _previousEventCount;
		/// <summary>
		/// This starts at construction time, so the first three seconds after creation are never
		/// treated as stopped.
		/// </summary>
		private DateTime _lastEventChange = DateTime.UtcNow;

		public bool CanHandle(AntResponse antResponse, byte pageNumber)
		{
			return pageNumber == 0x10;
		}

		public void Handle(AntResponse antResponse, byte[] dataPayload, AbstractAntNonAndroidDevice device)
		{
			var newEventCount = dataPayload[1];
			// A positive difference from the previous count restarts the three-second no-change
			// window.
			if (newEventCount.GetDifference(_previousEventCount) > 0)
			{
				_lastEventChange = DateTime.UtcNow;
			}
			_previousEventCount = newEventCount;

			var instantaneousPower = IsNotMovingDueToNoEventChanges() ?
				0 
				: (ushort)((dataPayload[6] << 0) + (dataPayload[7] << 8));

			_powerCallback(instantaneousPower);

			// A cadence byte of 0xFF means no cadence and is reported as null, even when stopped.
			if (dataPayload[3] != 0xFF)
			{
				var avgCadence = IsNotMovingDueToNoEventChanges() ? 0 : dataPayload[3];
				_cadenceCallback(avgCadence);
			}
			else
			{
				_cadenceCallback(null);
			}

			var bal = dataPayload[2];
			// Bit 7 flags that the low seven bits carry a balance percentage; 0xFF or a clear bit
			// reports null. Example: 0xB2 gives 50, which is reported as 0.5.
			var broadcastingSomething = (bal & 128) != 0;
			var balData = bal & 127;
			if ((bal == 0xFF) || !broadcastingSomething)
			{
				_rightBalanceCallback(null);
			}
			else
			{
				var balanceDouble = 1.0 * balData / 100.0;
				_rightBalanceCallback(balanceDouble);
			}
		}

		private bool IsNotMovingDueToNoEventChanges()
		{
			return _lastEventChange.AddSeconds(3) <= DateTime.UtcNow;
		}
	}
}
