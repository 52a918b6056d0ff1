/*
 * Converts distances between kilometres and miles by multiplying by a fixed factor.
 */
namespace ElneTia.Devices.Extensions
{
    public static class Conversions
    {
        private const double KilometersPerMile = 1.60934;
        private const double MilesPerKilometer = 0.6213727366498067;

        public static double KilometersToMiles(double value)
        {
            // For example, 10 km gives about 6.21 miles.
            return value * MilesPerKilometer;
        }

        public static double MilesToKilometers(double value)
        {
            return value * KilometersPerMile;
        }
    }
}
