/*
 * Decides which of two FTP values each consumer uses. Course data, prescribed values and log
 * parsing get the original ride's FTP. Interval processing, text display, the XAML-bound property
 * and the chart axis get the current FTP. FtpAxisMaximum doubles the current FTP and
 * FtpAxisAnnotationHeight halves that again, so 250 gives 500 and 250.
 */
namespace ElneTia.Shared.Services.Services
{
    public class FtpPolicy
    {
        private readonly int _originalRideFtp;
        private readonly int _currentRideFtp;

        public FtpPolicy(int originalRideFtp, int currentRideFtp)
        {
            _originalRideFtp = originalRideFtp;
            _currentRideFtp = currentRideFtp;
        }

        public int CourseData()
        {
            return _originalRideFtp;
        }

        public int IntervalProcessing()
        {
            return _currentRideFtp;
        }

        public int PrescribedValues()
        {
            return _originalRideFtp;
        }

        public int FtpAxisMaximum()
        {
            return _currentRideFtp*2;
        }

        public int FtpAxisAnnotationHeight()
        {
            return FtpAxisMaximum()/2;
        }

        public int TextBoxDisplay()
        {
            return _currentRideFtp;
        }

        public int LogParserLogging()
        {
            return _originalRideFtp;
        }

        public int ViewModelPropertyConsumedByXaml()
        {
            return _currentRideFtp;
        }
    }
}
