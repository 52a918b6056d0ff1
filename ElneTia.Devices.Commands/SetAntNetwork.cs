/*
 * Console entry point for "setAntNetwork". It parses a single -Network= value, throws on leftover
 * tokens and runs a new SetAntNetworkCommand. A false result, which means the network name was not
 * recognised, becomes an exception.
 */
using System;
using System.Linq;
using Mono.Options;
using ElneTia.Device.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{
	public class SetAntNetwork : IDeviceCommand
	{
		private readonly Func<SetAntNetworkCommand> _commandFactory;

		public SetAntNetwork(Func<SetAntNetworkCommand> commandFactory)
		{
			_commandFactory = commandFactory;
		}

		public string Name => "setAntNetwork";

		public void Execute(string[] args)
		{
			var parsedArgs = new SetAntNetworkArgs();

			var options = new OptionSet()
				.Add("Network=", v => parsedArgs.Network = v);

			// Tokens that no option claimed come back here, and they stop the command before
			// anything runs.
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
