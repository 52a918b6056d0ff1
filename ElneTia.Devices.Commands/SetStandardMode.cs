/*
 * Console entry point for "setStandardMode". It parses -DeviceId= and a StandardLevel, rejects
 * leftover tokens and runs a new SetStandardModeCommand, throwing when that command reports
 * failure.
 */
using System;
using System.Linq;
using ElneTia.Device.Commands.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;
using Mono.Options;

namespace ElneTia.Devices.Commands
{
	public class SetStandardMode : IDeviceCommand
	{
		private readonly Func<SetStandardModeCommand> _commandFactory;

		public SetStandardMode(Func<SetStandardModeCommand> commandFactory)
		{
			_commandFactory = commandFactory;
		}

		public string Name => "setStandardMode";

		public void Execute(string[] args)
		{
			var parsedArgs = new SetStandardModeArgs();

			// Level accepts -Level, -l or -L and is converted to the StandardLevel enum. A value
			// that does not convert makes Parse throw.
			var options = new OptionSet()
				.Add("DeviceId=", v => parsedArgs.DeviceId = v)
				.Add<StandardLevel>("Level|l|L=", v => parsedArgs.Level = v);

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
