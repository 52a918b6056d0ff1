/*
 * Range checks for sensor values: a value passes unchanged when it lies within inclusive bounds,
 * and otherwise becomes null.
 */
namespace ElneTia.Devices.Client
{
    public static class DeviceValueFilter
    {
        public const int MaxCadence = 255;
        public const int MaxHeartRate = 254;
        public const int MaxPower = 2000;
        public const double MaxSpeed = 150.0;

        public const int MinCadence = 0;
        public const int MinHeartRate = 1;
        public const int MinPower = 0;
        public const double MinSpeed = 0;

        public static int? Cadence(int? value)
        {
            // Lifted comparisons with null are false, so a null input returns null; for example
            // Cadence(255) returns 255, while Power(2001) and HeartRate(0) return null.
            return value <= MaxCadence && value >= MinCadence ? value : null;
        }

        public static int? HeartRate(int? value)
        {
            return value <= MaxHeartRate && value >= MinHeartRate ? value : null;
        }

        public static int? Power(int? value)
        {
            return value <= MaxPower && value >= MinPower ? value : null;
        }

        public static double? Speed(double? value)
        {
            return value <= MaxSpeed && value >= MinSpeed ? value : null;
        }
    }
}
