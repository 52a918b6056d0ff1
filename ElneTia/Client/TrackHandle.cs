/*
 * Times one named span with a Stopwatch. Start begins or resumes timing without resetting it. Stop
 * halts timing and logs the elapsed time under the identifier, while Dispose halts it without
 * logging.
 */
using System.Diagnostics;

namespace ElneTia.Client
{
    // Some helper methods to track elapsed time
    public class TrackHandle : ITrackHandle
    {
        private readonly string _identifier;
        private readonly Stopwatch _stopwatch = new Stopwatch();

        public TrackHandle(string identifier)
        {
            _identifier = identifier;
        }

        public void Dispose()
        {
            _stopwatch.Stop();
        }

        public void Stop()
        {
            _stopwatch.Stop();
            var elapsed = _stopwatch.Elapsed;
            // Dividing Milliseconds by 10 gives hundredths, so 83.456 seconds logs as 00:01:23.45.
            TrackingLastFileLogger.Log($"ElapsedTime: {elapsed.Hours:00}:{elapsed.Minutes:00}:{elapsed.Seconds:00}.{elapsed.Milliseconds / 10:00}", _identifier);
        }

        public void Start()
        {
            _stopwatch.Start();
        }
    }
}
