using System;
using ElneTia.Device.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{
    /// <summary>
    /// Console front end for "watchDevices": the -Speed, -Cadence, -HeartRate, -Power and
    /// -CyclingDynamics flags and -Throttle= seconds; leftovers and a false result throw.
    /// </summary>
    public class WatchDevices : IDeviceCommand
    {
        private readonly Func<WatchDevicesCommand> _commandFactory;

        public WatchDevices( Func<WatchDevicesCommand> commandFactory )
        {
            _commandFactory = commandFactory;
        }

        public string Name { get; } = "watchDevices";

        public void Execute( string[] args )
        {
            var parsedArgs = WatchArgs.Parse( args );
            var cmd = _commandFactory();
            cmd.Args = parsedArgs;

            if( !cmd.Exec() ) throw new Exception( "Command failed." );
        }
    }
}
