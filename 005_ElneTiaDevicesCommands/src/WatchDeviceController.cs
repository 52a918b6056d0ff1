using Mono.Options;
using ElneTia.Device.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{
	/// <summary>
	/// Registered as "watchDeviceController". Execute accepts any arguments and takes no action.
	/// </summary>
	public class WatchDeviceController : IDeviceCommand
	{
		public WatchDeviceController()
		{
		}

		public string Name => "watchDeviceController";

        public void Execute(string[] args)
		{
		}
	}
}
