/*
 * Turns successive 16-bit event-time and event-count readings into revolutions per minute, keeping
 * the previous reading and the last result between calls. CalculateRpm runs its checks in order:
 * first reading, stopped sensor, long gap, repeated time, then wraparound correction and the rate
 * itself.
 */
using System;

namespace ElneTia.Devices.Platform.ANT.LegacyPages
{
    public class RotationData
    {
        private const int MaxUpdateValue = 0xffff;
        private const int MaxCountValue = 0xffff;
        private int? _update;
        private int? _count;
        private DateTimeOffset? _lastUpdatedTime;
        private int _rpm;
        private static readonly TimeSpan TimeBeforeRollover = TimeSpan.FromSeconds(63);

        public int? CalculateRpm(DateTimeOffset now, int newUpdate, int newCount)
        {
            var time = now;
            // The first reading only sets the baseline, so no rate is returned yet.
            if (_lastUpdatedTime == null)
            {
                _update = newUpdate;
                _count = newCount;
                _lastUpdatedTime = now;
                return null;
            }

            // This runs before the 63-second check, so an unchanged time after 4 s or more gives
            // 0, not null. The stored time is not advanced here, so later unchanged pages keep
            // giving 0.
            if (HasNotMoved(newUpdate, time))
            {
                return 0;
            }

            // A gap over 63 s may span more than one wrap of the 16-bit time, so the delta is
            // dropped and this reading becomes the new baseline.
            if (HasMoreThanOneRolloverOccurred(time))
            {
                _lastUpdatedTime = time;
                _update = newUpdate;
                _count = newCount;
                return null;
            }

            if (HasNotUpdated(newUpdate))
            {
                return _rpm;
            }

            // Moving the stored value down by 65536 keeps the difference positive. For example,
            // old 65000 and new 500 become -536 and 500, a delta of 1036.
            if (HasUpdateRolledOver(newUpdate))
            {
                _update -= MaxUpdateValue + 1;
            }

            if (HasCountRolledOver(newCount))
            {
                _count -= MaxCountValue + 1;
            }

            var deltaCountPerRevolution = (newCount - _count.Value);
            var timeNow = (newUpdate - _update.Value);

            // Time is in 1/1024 s, so 2 counts over 2048 ticks give 2/2048×1024×60 = 60 rpm.
            _rpm = (int) Math.Round((deltaCountPerRevolution / (double) timeNow) * 1024 * 60);
            _lastUpdatedTime = time;
            _update = newUpdate;
            _count = newCount;

            return _rpm;
        }

        private bool HasMoreThanOneRolloverOccurred(DateTimeOffset time)
        {
            var difference = time - _lastUpdatedTime;
            return difference > TimeBeforeRollover;
        }

        private bool HasCountRolledOver(int newCount)
        {
            return newCount < _count && _count.HasValue;
        }

        private bool HasUpdateRolledOver(int newUpdate)
        {
            return newUpdate < _update && _update.HasValue;
        }

        private bool HasNotUpdated(int newUpdate)
        {
            return newUpdate == _update && _update.HasValue;
        }

        private bool HasNotMoved(int newUpdate, DateTimeOffset time)
        {
            var stoppedTime = time - TimeSpan.FromSeconds(4);
            return stoppedTime >= _lastUpdatedTime && newUpdate == _update;
        }
    }
}
