/*
 * Default Bluegiga connection settings: timeout 72, interval range 24 to 360, and zero latency.
 */
namespace ElneTia.Devices.Platform.Bluegiga.Interfaces
{
    public class ConnectionParameters
    {
        public const ushort DefaultTimeout  = 72;
        public const ushort IntervalMinimum = 24;
        public const ushort IntervalMaximum = 360;
        public const ushort DefaultLatency  = 0;
    }
}
