/*
 * Looks up the discovered device by Args.DeviceId. When that device is a trainer, it sets a
 * resistance mode built from Args.Scale.
 */
using System.Linq;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Devices.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{
	public class SetResistanceModeCommand : AbstractCommandDefinition
	{
		private readonly IConsoleViewUpdater _consoleController;
        private readonly IDeviceDiscoveryTracking _deviceDiscoveryTracking;

		/// <summary>
		/// Static, so every instance shares it, and each Exec replaces it with the latest lookup
		/// result.
		/// </summary>
		private static IDevice _targetDevice;

		public SetResistanceModeCommand(IConsoleViewUpdater consoleController, IDeviceDiscoveryTracking deviceDiscoveryTracking)
		{
			_consoleController = consoleController;
		    _deviceDiscoveryTracking = deviceDiscoveryTracking;
		}

        public override string Name
		{
			get
			{
				return "setResistanceMode";
			}
		}

		public SetResistanceModeArgs Args { get; set; }

		public override bool Exec()
		{
		    // The first device whose Id matches wins; a null DeviceId throws here.
		    _targetDevice = _deviceDiscoveryTracking.DiscoveredDevices.FirstOrDefault(d => d.Id == Args.DeviceId.ToString());

			// A missing device and a non-trainer both log at level Off and return false, which the
			// console wrapper turns into an exception.
			if (!(_targetDevice is ITrainerDevice trainerDevice))
			{
				_consoleController.UpdateView($"Cannot set resistance mode on device with Id {Args.DeviceId}", ConsoleLogLevel.Off);
				return false;
			}
			trainerDevice.SetResistanceMode(new ResistanceMode(Args.Scale));
			return true;
		}

		public override string ToStringFull()
		{
			return $"{Name} {Args}";
		}
	}
}
