/*
 * Console entry point for "setErgMode". It parses -DeviceId= and the power value, throws on
 * leftover tokens and runs a new SetErgModeCommand, throwing when that command reports failure.
 */
using System;
using System.Linq;
using ElneTia.Device.Commands.Interfaces;
using Mono.Options;

namespace ElneTia.Devices.Commands
{
	public class SetErgMode : IDeviceCommand
	{
		private readonly Func<SetErgModeCommand> _commandFactory;

        public SetErgMode(Func<SetErgModeCommand> commandFactory)
		{
			_commandFactory = commandFactory;
		}

		public string Name => "setErgMode";

		public void Execute(string[] args)
		{
			var parsedArgs = new SetErgModeArgs();

			// Power accepts -Power, -p or -P and is converted to ushort. A negative or non-numeric
			// value, or one above 65535, makes Parse throw before the command is built.
			var options = new OptionSet()
				.Add("DeviceId=", v => parsedArgs.DeviceId = v)
				.Add<ushort>("Power|p|P=", v => parsedArgs.Power = v);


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
