/*
 * Parses a log level and a record flag into LogLevelArgs and runs a new LogLevelCommand. Leftover
 * tokens or a false result throw.
 */
using System;
using System.Linq;
using Mono.Options;
using ElneTia.Device.Commands.Interfaces;
using ElneTia.Devices.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{

    public class LogLevel : IDeviceCommand
    {
        private readonly Func<LogLevelCommand> _commandFactory;

        public LogLevel( Func<LogLevelCommand> commandFactory )
        {
            _commandFactory = commandFactory;
        }

        public string Name => "loglevel";

        public void Execute( string[] args )
        {
            // Parse
            var parsedArgs = new LogLevelArgs 
            {
            };

            var p = new OptionSet()
            {
                    { "Level|level=", (ConsoleLogLevel v) => parsedArgs.Level = v },
                    { "RecordLogData=", (bool v) => parsedArgs.RecordLogData = v },
            };
            var r = p.Parse( args );

            // Validate
            if( r.Any() ) throw new Exception( $"Command '{string.Join( " ", args )}' had unexpected args: {string.Join( " ", r )} " );

            var cmd = _commandFactory();
            cmd.Args = parsedArgs;

            var exitSuccess = cmd.Exec();

            if( !exitSuccess ) throw new Exception( "Command failed." );
        }

    }

}
