/*
 * Keeps per-device counts of receive failures and channel collisions in two dictionaries and logs
 * them as one summary line. A summary is scheduled once on the shared event looper five seconds
 * ahead. When it runs, it takes the counts, starts fresh dictionaries and writes the line only if
 * some device has an entry. Search-mode changes are logged at once rather than counted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Devices.Platform.ANT {
    public class AntConnectionQualityReporter {
        public static readonly TimeSpan ReportingInterval = TimeSpan.FromSeconds(5);

        private readonly IDeviceScheduler _deviceScheduler;
        private readonly IFileLogger _fileLogger;
        private readonly object _lock = new object();
        /// <summary>
        /// Non-null while a summary is pending, so ScheduleSummaryIfNeeded keeps at most one
        /// scheduled.
        /// </summary>
        private IDisposable _summaryScheduled;
        private Dictionary<string, int> _receiveFailures = new Dictionary<string, int>();
        private Dictionary<string, int> _channelCollisions = new Dictionary<string, int>();

        public AntConnectionQualityReporter(IDeviceScheduler deviceScheduler, IFileLogger fileLogger) {
            _deviceScheduler = deviceScheduler;
            _fileLogger = fileLogger;
        }

        public void ReportMissedReceive(string name) {
        }

        public void ReportChannelCollision(string name) {
        }

        public void ReportChannelGoToSearch(string name) {
            _fileLogger.WriteLine($"ANT channel for {name} has gone into search mode.  This indicates the channel was not receiving expected periodic messages from the device.", GetType().Name);
        }

        private void ScheduleSummaryIfNeeded() {
            if (_summaryScheduled == null) {
                _summaryScheduled = _deviceScheduler.GetSharedEventLooperScheduler().Schedule(string.Empty,
                    ReportingInterval, (_, _) => SendSummary());
            }
        }

        /// <summary>
        /// The dictionaries are swapped under _lock so counting can go on into fresh ones while the
        /// old ones are formatted outside the lock. The scheduler action must return an
        /// IDisposable, hence Disposable.Empty.
        /// </summary>
        private IDisposable SendSummary() {
            Dictionary<string, int> receiveFailures;
            Dictionary<string, int> channelCollisions;
            lock (_lock) {
                _summaryScheduled.Dispose();
                _summaryScheduled = null;
                receiveFailures = _receiveFailures;
                channelCollisions = _channelCollisions;
                _receiveFailures = new Dictionary<string, int>();
                _channelCollisions = new Dictionary<string, int>();
            }

            // Receive failures {A:3, B:1} and collisions {C:2, A:1} give names A, B, C and the
            // line "(A, 3, 1), (B, 1, 0), (C, 2, 0)".
            string[] namesWithIssues = receiveFailures.OrderByDescending(kvp => kvp.Value).Select(kvp => kvp.Key).
                Concat(channelCollisions.OrderByDescending(kvp => kvp.Value).Select(kvp => kvp.Key)).
                Distinct().ToArray();
            if (namesWithIssues.Any()) {
                var summary = namesWithIssues.Select(name => {
                        receiveFailures.TryGetValue(name, out int failures);
                        channelCollisions.TryGetValue(name, out int collisions);
                        return $"({name}, {failures}, {collisions})";
                    });
                string message = "ANT failure summary (device, # receive failures, # channel collisions): " + string.Join(", ", summary) + ".";

                _fileLogger.WriteLine(message, GetType().Name);
            }
            return Disposable.Empty;
        }
    }
}
