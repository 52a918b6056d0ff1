/*
 * Looks up the discovered device by Args.DeviceId. When that device is a trainer, it sets standard
 * mode at Args.Level.
 */
using System.Linq;
using ElneTia.Device.Commands.Interfaces;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Devices.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{
	public class SetStandardModeCommand : AbstractCommandDefinition
	{
		private readonly IConsoleViewUpdater _consoleController;
		private readonly IDeviceService _deviceService;
		private readonly IDeviceDiscoveryTracking _deviceDiscoveryTracking;

		/// <summary>
		/// Static, so every instance shares it, and each Exec overwrites it with the latest lookup.
		/// </summary>
		private static IDevice _targetDevice;

		public SetStandardModeCommand(IConsoleViewUpdater consoleController, IDeviceService deviceService, IDeviceDiscoveryTracking deviceDiscoveryTracking)
		{
			_consoleController = consoleController;
			_deviceService = deviceService;
			_deviceDiscoveryTracking = deviceDiscoveryTracking;
		}

		public override string Name
		{
			get
			{
				return "setStandardMode";
			}
		}

		public SetStandardModeArgs Args { get; set; }

		public override bool Exec()
		{
			// The first matching Id wins; a null DeviceId throws here.
			_targetDevice = _deviceDiscoveryTracking.DiscoveredDevices.FirstOrDefault(d => d.Id == Args.DeviceId.ToString());

			// A missing device and a non-trainer both log at level Off and return false, so the
			// console wrapper throws.
			if (!(_targetDevice is ITrainerDevice trainerDevice))
			{
				_consoleController.UpdateView($"Cannot set resistance mode on device with Id {Args.DeviceId}", ConsoleLogLevel.Off);
				return false;
			}
			trainerDevice.SetStandardMode(new StandardMode(Args.Level));
			return true;
		}

		/// <summary>
		/// Renders the command line, e.g. "setStandardMode -DeviceId id -Level name".
		/// </summary>
		public override string ToStringFull()
		{
			return $"{Name} {Args}";
		}
	}
}
