/*
 * Recommends an FTP value by scaling the mean average power of the test intervals by a multiplier.
 * It returns null, after writing a log line, when no multiplier is given, when any interval
 * averaged zero power, or when the scaled result is not positive.
 */
using System.Linq;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Services
{
    public class FtpTestResultCalculator : IFtpTestResultCalculator
    {
        public int? GetFtpRecommendationFor(double? ftpMultiplier, IIntervalData[] testIntervals)
        {
            if (ftpMultiplier == null)
            {
                TrackingLastFileLogger.Log($"{nameof(GetFtpRecommendationFor)} returned null since there was no ftp mutiplier to use.", GetType().Name);
                return null;
            }

            // An empty interval array passes this check, and Average below then throws
            // InvalidOperationException.
            if (testIntervals.Any(x => x.AveragePower == 0))
            {
                TrackingLastFileLogger.Log($"{nameof(GetFtpRecommendationFor)} returned null since a test interval had 0 average power.", GetType().Name);
                return null;
            }

            // The cast truncates toward zero: a multiplier of 0.95 with interval powers of 200 and
            // 220 gives a mean of 210, then 199.5, returned as 199.
            var result = (int)(ftpMultiplier * testIntervals.Average(x => x.AveragePower)).Value;

            // Negative interval powers or a negative multiplier can make the result zero or less,
            // which is reported as null.
            if (result <= 0) {
                TrackingLastFileLogger.Log($"{nameof(GetFtpRecommendationFor)} returned null since the calculated average was {result}", GetType().Name);
                return null;
            }
            return result;
        }
    }
}
