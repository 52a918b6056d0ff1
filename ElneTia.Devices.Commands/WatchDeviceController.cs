using System;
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
			var parsedArgs = WatchArgs.Parse(args);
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
