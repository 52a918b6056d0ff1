/*
 * Maps an ANT battery status to a rough charge fraction between 0.1 and 1. Reserved and invalid
 * codes return null.
 */
using ElneTia.Devices.Platform.ANT.Pages;

namespace ElneTia.Devices.Extensions
{
    public static class BatteryStatusExtensions
    {
        public static double? ToPercent(this AntBatteryStatus status)
        {
            switch (status)
            {
                case AntBatteryStatus.Reserved:
                case AntBatteryStatus.ReservedForFutureUse:
                case AntBatteryStatus.Invalid:
                    return null;
                case AntBatteryStatus.New:
                    return 1;
                case AntBatteryStatus.Good:
                    return 0.75;
                case AntBatteryStatus.Ok:
                    return 0.5;
                case AntBatteryStatus.Low:
                    return 0.25;
                case AntBatteryStatus.Critical:
                    return 0.1;
                default:
                    // Any value not listed above is logged with its raw status and then treated
                    // like Invalid, returning null.
                    TrackingLastFileLogger.Log($"Unknown AntBatteryStatus received {status}", nameof(BatteryStatusExtensions));
                    return null;
            }
        }
    }
}
