/*
 * Command object for loglevel; Exec returns true without reading Args, and ToStringFull joins the
 * name with the args, for example loglevel -Level Trace -RecordLogData True.
 */
using Mono.Options;
using ElneTia.Device.Commands.Interfaces;
using ElneTia.Devices.Client;
using ElneTia.Devices.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{
    public class LogLevelCommand : AbstractCommandDefinition
    {
        public override string Name => "loglevel";

        public virtual LogLevelArgs Args { get; set; }

        public override bool Exec()
        {
            return true;
        }

        public override string ToStringFull()
        {
            return $"{Name} {Args}";
        }
    }
}
