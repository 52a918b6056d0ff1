using System;
using System.Linq;
using Mono.Options;
using ElneTia.Device.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{
	/// <summary>
	/// Registered as "watchDeviceController". It parses the same options as "watchDevices", rejects
	/// leftovers and throws when the underlying WatchDeviceControllerCommand reports failure.
	/// </summary>
	public class WatchDeviceController : IDeviceCommand
	{
		private readonly Func<WatchDeviceControllerCommand> _commandFactory;

		public WatchDeviceController(Func<WatchDeviceControllerCommand> commandFactory)
		{
			_commandFactory = commandFactory;
		}

		public string Name => "watchDeviceController";

        public void Execute(string[] args)
		{
			var parsedArgs = new WatchArgs();

			var options = new OptionSet()
				.Add("Speed", v => parsedArgs.Speed = v != null)
				.Add("Cadence", v => parsedArgs.Cadence = v != null)
				.Add("HeartRate", v => parsedArgs.HeartRate = v != null)
				.Add("Power", v => parsedArgs.Power = v != null)
				.Add("CyclingDynamics", v => parsedArgs.CyclingDynamics = v != null)
				.Add<double>("Throttle=", v => parsedArgs.Throttle = v);

			var extra = options.Parse(args);

			if(extra.Any())
			{
				throw new Exception($"Command '{string.Join(" ", args)}' had unexpected args: {string.Join(" ", extra)} ");
			}

			var command = _commandFactory();
			command.Args = parsedArgs;
			var didSucceed = command.Exec();
			if(!didSucceed)
			{
				throw new Exception("Command failed.");
			}
		}
	}
}
