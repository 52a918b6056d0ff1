/*
 * Maps a network name to an AntNetworkType and applies it through the device service.
 */
using System;
using ElneTia.Device.Commands.Interfaces;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{
	public class SetAntNetworkCommand : AbstractCommandDefinition
	{
		private readonly IDeviceService _deviceService;

		public SetAntNetworkCommand(IDeviceService deviceService)
		{
			_deviceService = deviceService;
		}

		public override string Name
		{
			get
			{
				return "setAntNetwork";
			}
		}

		public SetAntNetworkArgs Args { get; set; }

		public override bool Exec()
		{
			// Matching ignores case: "antplus" picks AntPlus, while "saris" and "cycleops" both
			// pick Saris. A null Network throws here.
			if (Args.Network.ToLowerInvariant() == "antplus")
			{
				_deviceService.SetAntNetwork(AntNetworkType.AntPlus);
			}
			else if (Args.Network.ToLowerInvariant() == "saris" || Args.Network.ToLowerInvariant() == "cycleops")
			{
				_deviceService.SetAntNetwork(AntNetworkType.Saris);
			}
			else
			{
				// Any other name changes nothing and reports failure.
				return false;
			}

			return true;
		}

		public override string ToStringFull()
		{
			return $"{Name} {Args}";
		}
	}
}
