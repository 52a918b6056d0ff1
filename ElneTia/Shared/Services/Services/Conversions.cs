/*
 * Static unit conversions between kilometres, miles and metres, each done by multiplying by a
 * fixed factor.
 */
namespace ElneTia.Shared.Services.Services
{
    public static class Conversions
    {
        private const double KilometersPerMile = 1.6093400d;
        private const double MilesPerKilometer = 0.6213727366498067d;
        private const double MetersPerMile = 1609.34d;
        private const double MilesPerMeter = 0.0006213727366498068d;

        public static double KilometersToMiles(double value)
        {
            return value * MilesPerKilometer;
        }

        public static double MilesToKilometers(double value)
        {
            return value * KilometersPerMile;
        }
        
        /// <summary>
        /// Reuses the per-kilometre distance factor because the hours cancel; 32.18688 km/h gives
        /// about 20 mph.
        /// </summary>
        public static double KmPerHourToMilesPerHour(double value)
        {
            return value * MilesPerKilometer;
        }

        public static double MetersToMiles(double value)
        {
            return value * MilesPerMeter;
        }

        public static double MilesToMeters(double value)
        {
            return value * MetersPerMile;
        }
    }
}
