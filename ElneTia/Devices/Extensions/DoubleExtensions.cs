namespace ElneTia.Devices.Extensions
{
    public static class DoubleExtensions
    {
        /// <summary>
        ///     Calculate speed in kph
        /// </summary>
        /// <param name="wheelRpm">RPM of wheel</param>
        /// <param name="wheelCircumference">Circumference of wheel in meters</param>
        /// <returns>Speed in kph</returns>
        public static double CalculateSpeed(this int wheelRpm, double wheelCircumference)
        {
            return wheelRpm * (wheelCircumference / 1000) * 0.06;
        }

        public static double MetersPerSecondToKmh(this double metersPerSecond)
        {
            // Multiplies by 3600 seconds per hour and divides by 1000 metres per kilometre, so 10
            // m/s gives 36 km/h.
            return metersPerSecond * 60 * 60 / 1000;
        }
    }
}
