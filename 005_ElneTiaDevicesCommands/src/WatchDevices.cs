using System;
using System.Linq;
using Mono.Options;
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
            var parsedArgs = new WatchArgs();

            var p = new OptionSet()
            {
                    { "Speed", v => parsedArgs.Speed = v != null },
                    { "Cadence", v => parsedArgs.Cadence = v != null },
                    { "HeartRate", v => parsedArgs.HeartRate = v != null },
                    { "Power", v => parsedArgs.Power = v != null },
                    { "CyclingDynamics", v => parsedArgs.CyclingDynamics = v != null },
                    { "Throttle=", (double v) => parsedArgs.Throttle = v },
            };
            var r = p.Parse( args );

            if( r.Any() ) throw new Exception( $"Command '{string.Join( " ", args )}' had unexpected args: {string.Join( " ", r )} " );

            var cmd = _commandFactory();
            cmd.Args = parsedArgs;

            if( !cmd.Exec() ) throw new Exception( "Command failed." );
        }
    }
}
