/*
 * Derives power and cadence from successive event count, period and accumulated torque readings,
 * keeping the previous readings so it can work with differences. Each Update zeroes both values,
 * computes new ones when the event count advanced, or otherwise leaves them unchanged.
 */
using System;

using ElneTia.Devices.Extensions;

namespace ElneTia.Devices.Platform.ANT
{
    public class TorquePowerDataCalculator
    {
        private byte _previousEventCount;
        private ushort _previousPeriod;
        private ushort _previousAccumulatedTorque;
        private DateTime _lastEventChange = DateTime.UtcNow;

        public TorquePowerDataCalculator()
        {
            LastUpdatedTime = DateTime.MinValue;
        }

        public int Power { get; private set; }
        public int Rpm { get; private set; }
        public DateTime LastUpdatedTime { get; private set; }

        public void Update(byte eventCount, ushort period, ushort accumulatedTorque)
        {
            var eventCountDifference = eventCount.GetDifference(_previousEventCount);
            var periodDifference = period.GetDifference(_previousPeriod);

            if (eventCountDifference > 0)
            {
                _lastEventChange = DateTime.UtcNow;
            }

            // Both values are zeroed when more than 32 s have passed since the last Update, which
            // is always the case on the first call because LastUpdatedTime starts at MinValue.
            // They are also zeroed when the event count has not changed for 3 s, or when events
            // advanced while the period did not, which keeps the divisions below from dividing by
            // zero.
            if (PeriodRolloverPossible() || IsNotMovingDueToNoEventChanges() || (periodDifference == 0 && eventCountDifference > 0))
            {
                Power = 0;
                Rpm = 0;
            } 
            else if(eventCountDifference > 0)
            {
                //eventCountDifference > 0 means the power meter has sent a message more recently than the last update
                Power = (int)(402.1238596594935 * (accumulatedTorque.GetDifference(_previousAccumulatedTorque) / (double)periodDifference));
                // This is integer division; for example, one event over a period difference of
                // 2048 gives 60.
                Rpm = (122880 * eventCountDifference) / periodDifference;
            }

            LastUpdatedTime = DateTime.UtcNow;

            // The previous readings are stored on every call, including calls that zeroed the
            // output.
            _previousEventCount = eventCount;
            _previousPeriod = period;
            _previousAccumulatedTorque = accumulatedTorque;
        }

        private bool PeriodRolloverPossible()
        {
            return (DateTime.UtcNow - LastUpdatedTime) > TimeSpan.FromSeconds(32);
        }

        private bool IsNotMovingDueToNoEventChanges()
        {
            //if no Bike Power or Speed and Cadence pages have been received for 3 seconds, assume the wheel is not moving
            return (_lastEventChange.AddSeconds(3) <= DateTime.UtcNow);
        }

    }
}
