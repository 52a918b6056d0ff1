/*
 * Parses the connect arguments, rejects leftover tokens, and runs a new ConnectCommand with the
 * parsed DeviceId.
 */
using System;
using System.Linq;
using Mono.Options;
using ElneTia.Device.Commands.Interfaces;
using ElneTia.Devices.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{

    public class Connect : IDeviceCommand
    {
        private readonly Func<ConnectCommand> _commandFactory;

        public Connect( Func<ConnectCommand> commandFactory )
        {
            _commandFactory = commandFactory;
        }

        public string Name => "connect";

        public void Execute( string[] args )
        {
            // Parse
            var parsedArgs = new ConnectArgs
            {
            };

            var p = new OptionSet()
            {
                    { "DeviceId=", v => parsedArgs.DeviceId = v },
            };
            var r = p.Parse( args );

            // Validate
            if( r.Any() ) throw new Exception( $"Command '{string.Join( " ", args )}' had unexpected args: {string.Join( " ", r )} " );

            var cmd = _commandFactory();
            cmd.Args = parsedArgs;

            // The Boolean from Exec is discarded, so a missing or already connected device is
            // reported only on the console and Execute still returns normally.
            cmd.Exec();
        }

    }

}
