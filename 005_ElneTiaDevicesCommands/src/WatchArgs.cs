namespace ElneTia.Devices.Commands
{
    /// <summary>
    /// Flags that select which sensor data to watch, plus a Throttle value.
    /// </summary>
    public class WatchArgs
    {
        public virtual bool Speed { get; set; }
        public virtual bool Cadence { get; set; }
        public virtual bool HeartRate { get; set; }
        public virtual bool Power { get; set; }
        public virtual bool CyclingDynamics { get; set; }
        public virtual double Throttle { get; set; }

        /// <summary>
        /// Only the set flags are joined, with spaces between them, e.g. Speed and Power give
        /// "-Speed -Power". Throttle is never included, and with no flags set the result is an
        /// empty string.
        /// </summary>
        public override string ToString()
        {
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
            if (CyclingDynamics)
            {
                s += delim + "-CyclingDynamics";
            }

            return s;
        }
    }
}
