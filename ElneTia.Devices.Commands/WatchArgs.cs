/*
 * Holds which readings to watch plus a throttle value. It parses these from console tokens and
 * prints the flags back.
 */
using System;
using System.Linq;
using Mono.Options;

namespace ElneTia.Devices.Commands
{
    public class WatchArgs
    {
        public virtual bool Speed { get; set; }
        public virtual bool Cadence { get; set; }
        public virtual bool HeartRate { get; set; }
        public virtual bool Power { get; set; }
        public virtual bool CyclingDynamics { get; set; }
        /// <summary>
        /// Throttle is never written by ToString, so printed flags never show it.
        /// </summary>
        public virtual double Throttle { get; set; }

        /// <summary>
        /// The console's -Speed, -Cadence, -HeartRate, -Power and -CyclingDynamics flags and
        /// -Throttle= seconds; leftovers throw.
        /// </summary>
        public static WatchArgs Parse(string[] args)
        {
            var parsedArgs = new WatchArgs();
            // The bare flags take no value; giving one passes a non-null value to its handler,
            // which sets the property true. Throttle= is converted to double, so a non-numeric
            // value makes Parse throw.
            var options = new OptionSet()
                .Add("Speed", v => parsedArgs.Speed = v != null)
                .Add("Cadence", v => parsedArgs.Cadence = v != null)
                .Add("HeartRate", v => parsedArgs.HeartRate = v != null)
                .Add("Power", v => parsedArgs.Power = v != null)
                .Add("CyclingDynamics", v => parsedArgs.CyclingDynamics = v != null)
                .Add<double>("Throttle=", v => parsedArgs.Throttle = v);

            var extra = options.Parse(args);
            if (extra.Any())
            {
                throw new Exception($"Command '{string.Join(" ", args)}' had unexpected args: {string.Join(" ", extra)} ");
            }
            return parsedArgs;
        }

        public override string ToString()
        {
            // delim starts empty and becomes a space once a flag is written. The result therefore
            // has single spaces between flags and none at either end. For example, Speed and Power
            // true gives "-Speed -Power", and all flags false gives an empty string.
            var s = "";
            var delim = "";
            if (Speed)
            {
                s += delim + "-Speed";
                delim = " ";
            }
            if (Cadence)
            {
                s += delim + "-Cadence";
                delim = " ";
            }
            if (HeartRate)
            {
                s += delim + "-HeartRate";
                delim = " ";
            }
            if (Power)
            {
                s += delim + "-Power";
                delim = " ";
            }
            // This is the last flag, so it does not need to set delim.
            if (CyclingDynamics)
            {
                s += delim + "-CyclingDynamics";
            }

            return s;
        }
    }
}
