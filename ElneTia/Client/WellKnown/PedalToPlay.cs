/*
 * Start thresholds are cadence 50, power 20, and 3 seconds of power time. The stop values are
 * derived as one below the start values, 49 and 19, so changing a start value also moves its stop
 * value.
 */
using System;

namespace ElneTia.Client.WellKnown
{
    public static class PedalToPlay
    {
        public static class StartThresholds
        {
            public static readonly int Cadence = 50;
            public static readonly int Power = 20;
            public static readonly TimeSpan PowerTime = TimeSpan.FromSeconds(3);
        }

        public static class StopThresholds
        {
            public static readonly int Cadence = StartThresholds.Cadence - 1;
            public static readonly int Power = StartThresholds.Power - 1;
        }
    }
}
