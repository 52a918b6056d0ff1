using ElneTia.Interfaces;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Turns an FTP test's intervals into a recommended FTP.
    /// </summary>
    public interface IFtpTestResultCalculator
    {
        /// <summary>
        /// This is used to compute the ftp recommendation value from an FTP test.
        /// </summary>
        /// <param name="ftpMultiplier">The FTP multiplier of the workout taken.</param>
        /// <param name="testIntervals">All of the user's tick response in the test workout.</param>
        int? GetFtpRecommendationFor(double? ftpMultiplier, IIntervalData[] testIntervals);
    }
}
