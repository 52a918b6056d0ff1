/*
 * Parses the disconnect arguments into a ConnectArgs, which holds only a DeviceId, and runs a
 * fresh DisconnectCommand. Leftover tokens or a false result throw.
 */
using System;
using System.Linq;
using Mono.Options;
using ElneTia.Device.Commands.Interfaces;
using ElneTia.Devices.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{

    public class Disconnect : IDeviceCommand
    {
        private readonly Func<DisconnectCommand> _commandFactory;

        public Disconnect( Func<DisconnectCommand> commandFactory )
        {
            _commandFactory = commandFactory;
        }

        public string Name => "disconnect";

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
            // Unconsumed tokens come back from Parse and are rejected below.
            var r = p.Parse( args );

            // Validate
            if( r.Any() ) throw new Exception( $"Command '{string.Join( " ", args )}' had unexpected args: {string.Join( " ", r )} " );

            var cmd = _commandFactory();
            cmd.Args = parsedArgs;

            var exitSuccess = cmd.Exec();

            // The failure message echoes the command name and raw arguments, for example Command
            // failed: disconnect -DeviceId 7.
            if( !exitSuccess ) throw new Exception( "Command failed: " + this.Name + " " + string.Join(" ", args));
        }

    }

}
