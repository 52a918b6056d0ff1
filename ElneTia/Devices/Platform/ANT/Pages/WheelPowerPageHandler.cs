/*
 * Decodes torque pages (0x11) for power devices. The event count, period and torque ticks are fed
 * to a calculator, and its power and rpm are pushed to the device along with the raw cadence byte.
 * Any other device type is ignored.
 */
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Extensions;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Handlers;

namespace ElneTia.Devices.Platform.ANT.Pages
{
	public class WheelPowerPageHandler : IPageHandler
	{
		public bool CanHandle(AntResponse antResponse, byte pageNumber)
		{
			return 0x11 == pageNumber;
		}

		/// <summary>
		/// The calculator lives as long as the handler, so its state carries over from one page to
		/// the next.
		/// </summary>
		private readonly TorquePowerDataCalculator _torquePowerDataCalculator = new TorquePowerDataCalculator();

		public bool IsCadenceValid { get; internal set; }

		public bool IsPedalPowerValid { get; internal set; }

		public void Handle(AntResponse antResponse, byte[] dataPayload, AbstractAntNonAndroidDevice device)
		{
			var powerDevice = device as PowerDevice;

			if (powerDevice == null)
			{
				return;
			}

			var eventCount = dataPayload[1];
			var cadence = dataPayload[3];
			// Period and torque ticks are little-endian 16-bit values from bytes 4-5 and 6-7.
			var period = (ushort)((dataPayload[4] << 0) + (dataPayload[5] << 8));
			var torqueTicks = (ushort) ((dataPayload[6] << 0) + (dataPayload[7] << 8));

			_torquePowerDataCalculator.Update(eventCount, period, torqueTicks);

			powerDevice.UpdatePower(_torquePowerDataCalculator.Power);
			powerDevice.UpdateSpeed(_torquePowerDataCalculator.Rpm);
			// A cadence of 0xFF means no cadence and is sent as null.
			powerDevice.UpdateCadence(cadence == 0xFF ? (int?)null : cadence);
		}
	}
}
