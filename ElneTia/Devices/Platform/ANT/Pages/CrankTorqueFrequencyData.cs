/*
 * Turns successive crank torque frequency readings into cadence and power. Each reading carries an
 * 8-bit event count and 16-bit timestamp and torque tick counters. Update is called once per
 * reading and diffs each counter against the values kept from the previous call. Cadence comes
 * from the time per event, and torque from the tick rate, slope and offset. A long gap, or twelve
 * readings without a new event, resets both outputs to zero.
 */
using System;
using ElneTia.Devices.Extensions;

namespace ElneTia.Devices.Platform.ANT.Pages
{
    public class CrankTorqueFrequencyData
    {
        private byte _previousEventCount;
        private ushort _previousTimestamp;
        private ushort _previousTorqueTicksStamp;
        /// <summary>
        /// Counts consecutive Update calls that brought no new crank event; it resets to 0 as soon
        /// as an event arrives.
        /// </summary>
        private int _noEventCount;
        public CrankTorqueFrequencyData()
        {
            //initalize data
            LastUpdatedTime = DateTime.MinValue;
        }
        public int? Power { get; private set; }
        public int Cadence { get; private set; }

        public DateTime LastUpdatedTime { get; set; }

        public void Update(byte eventCount, ushort timestamp, ushort torqueTicksStamp, ushort slope, int offset)
        {
            var deltaEventCount = eventCount.GetDifference(_previousEventCount);
            var deltaTimestamp = timestamp.GetDifference(_previousTimestamp);
            var deltaTorqueTicksStamp = torqueTicksStamp.GetDifference(_previousTorqueTicksStamp);

            _previousEventCount = eventCount;
            _previousTimestamp = timestamp;
            _previousTorqueTicksStamp = torqueTicksStamp;

            // LastUpdatedTime starts at DateTime.MinValue, so the first Update after construction
            // lands here unless LastUpdatedTime was set from outside; the deltas only feed the
            // maths from the second reading on.
            if (HasMoreThanOneRolloverOccured())
            {
                LastUpdatedTime = DateTime.UtcNow;
                Power = 0;
                Cadence = 0;
                return;
            }

            LastUpdatedTime = DateTime.UtcNow;

            if (deltaEventCount > 0)
            {
                _noEventCount = 0;

                // Timestamp ticks are 0.0005 s, so 2000 ticks over 2 events gives 0.5 s per
                // revolution and, below, a cadence of 60 / 0.5 = 120.
                var timePer2mSegment = (deltaTimestamp / (double)deltaEventCount) * (0.0005);
                if (deltaTimestamp == 0)
                {
                    return;
                }

                Cadence = (int)Math.Round(60.0 / timePer2mSegment);

                if (deltaTorqueTicksStamp == 0)
                {
                    // Events arrived but no torque ticks did, so cadence is updated while power
                    // becomes unknown (null).
                    Power = null;
                    return;
                }

                var periodOver2Mil = deltaTimestamp * (0.0005);
                var deltaT = periodOver2Mil / deltaTorqueTicksStamp;
                // Example: 600 torque ticks in 2000 timestamp ticks (1 s) is a 600 Hz tick rate;
                // offset 500 and slope 100 give (600 - 500) / 10 = 10, and power is 10 * 120 * π /
                // 30 ≈ 125 after truncation.
                var torque = ((1.0 / deltaT) - offset) / (slope / 10.0);
                Power = (int)((torque * Cadence * Math.PI) / 30.0);
            }
            else
            {
                // The first 11 idle calls keep the previous Power and Cadence; the 12th and every
                // later one zeroes them.
                if (++_noEventCount < 12)
                {
                    return;
                }

                Power = 0;
                Cadence = 0;
            }
        }

        private bool HasMoreThanOneRolloverOccured()
        {
            var deltaTime = DateTime.UtcNow - LastUpdatedTime;
            // The limit is just under 65536 * 0.0005 = 32.768 s, the span of the 16-bit timestamp
            // counter.
            return deltaTime > TimeSpan.FromSeconds(32.7);
        }
    }
}
