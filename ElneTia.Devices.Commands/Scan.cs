/*
 * Console entry point for "scan". It reads -Action= and -AutoConnect= into a ScanArgs and rejects
 * any leftover tokens with an exception that names them. It then hands the args to a new
 * ScanCommand from the factory and throws when Exec returns false.
 */
using System;
using System.Linq;
using ElneTia.Device.Commands.Interfaces;
using Mono.Options;

namespace ElneTia.Devices.Commands
{
	public class Scan : IDeviceCommand
	{
        private readonly Func<ScanCommand> _commandFactory;

        public Scan(Func<ScanCommand> commandFactory)
        {
            _commandFactory = commandFactory;
        }

        public string Name => "scan";

		public void Execute(string[] args)
		{
		    var parsedArgs = new ScanArgs();

		    var options = new OptionSet()
		        .Add("Action=", v => parsedArgs.Action = v)
		        .Add("AutoConnect=", v => parsedArgs.AutoConnect = v);

		    // Parse returns the tokens that no option claimed, so an empty list means every arg
		    // was recognised.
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
