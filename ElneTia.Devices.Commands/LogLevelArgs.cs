/*
 * Holds loglevel options with Level defaulting to Debug, so omitting both flags prints -Level
 * Debug -RecordLogData False.
 */
using ElneTia.Devices.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{
    public class LogLevelArgs
    {
        public virtual ConsoleLogLevel Level { get; set; } = ConsoleLogLevel.Debug;
        public virtual bool RecordLogData { get; set; }

        public override string ToString()
        {
            return $"-Level {Level} -RecordLogData {RecordLogData}";
        }
    }
}
