/*
 * Runs ConnectVirtualPowerCommand with no options. Any argument at all is rejected before the
 * command is created, and a false Exec result becomes an exception.
 */
using System;
using System.Linq;
using Mono.Options;
using ElneTia.Device.Commands.Interfaces;
using ElneTia.Devices.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{

    public class ConnectVirtualPower : IDeviceCommand
    {
        private readonly Func<ConnectVirtualPowerCommand> _commandFactory;

        public ConnectVirtualPower( Func<ConnectVirtualPowerCommand> commandFactory )
        {
            _commandFactory = commandFactory;
        }

        public string Name => "connectVirtualPower";

        public void Execute( string[] args )
        {
            // Validate
            if( args.Any() ) throw new Exception( $"Unexpected args: { string.Join( " ", args )}" );

            var cmd = _commandFactory();
            var exitSuccess = cmd.Exec();

            if( !exitSuccess ) throw new Exception( "Command failed." );
        }

    }

}
