/*
 * Converts RSSI readings into five signal-strength bands and smooths a stream of readings. For
 * example, -65 falls below -60 but meets -70, so it maps to Medium. Null readings map to null.
 */
using System;
using System.Reactive.Linq;

namespace ElneTia
{
    public static class SignalStrengthUtils
    {
        public static SignalStrength5Bars? RssiAs5Bars(int? value)
        {
            return value.HasValue ? RssiAs5Bars(value.Value) : default(SignalStrength5Bars?);
        }

        public static SignalStrength5Bars RssiAs5Bars(int value)
        {
            return value >= -50 ? SignalStrength5Bars.High :
                value >= -60 ? SignalStrength5Bars.MediumHigh :
                value >= -70 ? SignalStrength5Bars.Medium :
                value >= -80 ? SignalStrength5Bars.MediumLow :
                SignalStrength5Bars.Low;
        }

        public static IObservable<SignalStrength5Bars?> RssiAsThrottledSignalStrength(this IObservable<int?> rssiObservable)
        {
            // Repeated bands are dropped first, and then a band is emitted only once 0.5 s passes
            // without a newer distinct band.
            return rssiObservable.Select(RssiAs5Bars)
                .DistinctUntilChanged()
                .Throttle(TimeSpan.FromSeconds(0.5));
        }
    }
}
