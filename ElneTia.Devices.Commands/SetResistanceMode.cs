/*
 * Console entry point for "setResistanceMode". It parses -DeviceId= and -Scale=, rejects leftover
 * tokens and runs a new SetResistanceModeCommand, throwing when that command reports failure.
 */
using System;
using System.Linq;
using ElneTia.Device.Commands.Interfaces;
using Mono.Options;

namespace ElneTia.Devices.Commands
{
	public class SetResistanceMode : IDeviceCommand
	{
		private readonly Func<SetResistanceModeCommand> _commandFactory;

        public SetResistanceMode(Func<SetResistanceModeCommand> commandFactory)
		{
			_commandFactory = commandFactory;
		}

		public string Name => "setResistanceMode";

		public void Execute(string[] args)
		{
			var parsedArgs = new SetResistanceModeArgs();

			// Scale is converted to float, so a non-numeric value makes Parse throw before the
			// command is built.
			var options = new OptionSet()
				.Add("DeviceId=", v => parsedArgs.DeviceId = v)
				.Add<float>("Scale=", v => parsedArgs.Scale = v);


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
