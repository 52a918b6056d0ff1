/*
 * Console entry point for "version". It passes one boolean arg to a new VersionCommand.
 */
using System;
using System.Linq;
using ElneTia.Device.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{
	public class Version : IDeviceCommand
	{
		private readonly Func<VersionCommand> _commandFactory;

		public Version(Func<VersionCommand> commandFactory)
		{
			_commandFactory = commandFactory;
		}

		public string Name => "version";

		public void Execute(string[] args)
		{
			// Single throws unless there is exactly one arg. bool.Parse accepts "true" or "false"
			// in any case and throws on anything else.
			var isDetailed = bool.Parse(args.Single());
			var command = _commandFactory();
			command.Detailed = isDetailed;
			var didSucceed = command.Exec();

			if(!didSucceed)
			{
				throw new Exception("Command failed.");
			}
		}
	}
}
