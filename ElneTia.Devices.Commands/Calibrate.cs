/*
 * Turns the calibrate command line into a CalibrateArgs and rejects any leftover tokens. It then
 * hands the args to a CalibrateCommand obtained from the factory and runs it. A false result from
 * Exec becomes an exception.
 */
using System;
using System.Linq;
using Mono.Options;
using ElneTia.Device.Commands.Interfaces;
using ElneTia.Devices.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{
    public class Calibrate : IDeviceCommand
    {
        /// <summary>
        /// Invoked on every Execute, so no command object is held between runs.
        /// </summary>
        private readonly Func<CalibrateCommand> _commandFactory;

        public Calibrate( Func<CalibrateCommand> commandFactory )
        {
            _commandFactory = commandFactory;
        }

        public string Name => "calibrate";

        public void Execute( string[] args )
        {
            // Parse
            var parsedArgs = new CalibrateArgs 
            {
            };

            var p = new OptionSet()
            {
                    { "DeviceId=", v => parsedArgs.DeviceId = v },
            };
            // Parse returns the tokens no option consumed; for example -DeviceId=7 extra leaves
            // extra, which triggers the exception below.
            var r = p.Parse( args );

            // Validate
            if( r.Any() ) throw new Exception( $"Command '{string.Join( " ", args )}' had unexpected args: {string.Join( " ", r )} " );

            var cmd = _commandFactory();
            cmd.Args = parsedArgs;

            if( !cmd.Exec() ) throw new Exception( "Command failed." );
        }

    }

}
