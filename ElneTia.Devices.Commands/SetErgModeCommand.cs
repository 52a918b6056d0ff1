/*
 * Finds the discovered device whose Id equals Args.DeviceId. If that device is a trainer, it sets
 * ERG mode at the requested power.
 */
using System.Linq;
using ElneTia.Device.Commands.Interfaces;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Devices.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{
	public class SetErgModeCommand : AbstractCommandDefinition
	{
		private readonly IConsoleViewUpdater _consoleController;
		private readonly IDeviceDiscoveryTracking _deviceDiscoveryTracking;

	    /// <summary>
	    /// Static, so every instance shares the most recent lookup, and each Exec overwrites it.
	    /// </summary>
	    private static IDevice _targetDevice;

		public SetErgModeCommand(IConsoleViewUpdater consoleController, IDeviceDiscoveryTracking deviceDiscoveryTracking)
		{
			_consoleController = consoleController;
			_deviceDiscoveryTracking = deviceDiscoveryTracking;
		}

		public override string Name
		{
			get
			{
				return "setErgMode";
			}
		}

		public SetErgModeArgs Args { get; set; }

		public override bool Exec()
		{
			// The first match wins; a null DeviceId throws here.
			_targetDevice = _deviceDiscoveryTracking.DiscoveredDevices.FirstOrDefault(d => d.Id == Args.DeviceId.ToString());

			// Covers both no match (null) and a device that is not a trainer. The message is
			// written at level Off and Exec returns false.
			if (!(_targetDevice is ITrainerDevice trainerDevice))
			{
				_consoleController.UpdateView($"Cannot set ERG mode on device with Id {Args.DeviceId}", ConsoleLogLevel.Off);
				return false;
			}
			trainerDevice.SetErgMode(new ErgMode { Power = Args.Power });
			return true;
		}

		public override string ToStringFull()
		{
			return $"{Name} {Args}";
		}
	}
}
