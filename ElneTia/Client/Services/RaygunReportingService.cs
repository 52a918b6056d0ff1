/*
 * Raygun-backed error reporting shared by platform subclasses, which decide whether reporting is
 * on and how the client is built. Initialize creates the client once, and Identify and
 * LogAndReport do nothing until it exists. Identify stores user traits that the SendingMessage
 * hook copies into every outgoing report, together with the log file id and the channel and
 * platform tags. The tracking data is shared across threads and guarded by one lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Services.Extensions;
using ElneTia.Interfaces;
using Mindscape.Raygun4Net;
using Mindscape.Raygun4Net.Messages;
using IFileLogger = ElneTia.Interfaces.IFileLogger;

// ReSharper disable CheckNamespace

namespace ElneTia.Client.Services
{
    public abstract class RaygunReportingService : IReportingService
    {
        private const string FileLoggerErrorTag = "ReportingServiceError";
        private readonly ISystemInfoProvider _systemInfoProvider;
        private readonly IFileLogger _fileLogger;
        private RaygunClient _client;

        private string AllApplicationsApiKey { get { return "RAYGUN_API_KEY_PLACEHOLDER"; } }

        private readonly object _trackingInformationLock = new object();
        private Dictionary<string, object> _trackingInformation = new Dictionary<string, object>();

        public RaygunReportingService(ISystemInfoProvider systemInfoProvider, IFileLogger fileLogger)
        {
            // ReSharper disable once UseNullPropagation
            if (systemInfoProvider == null)
            {
                throw new ArgumentNullException("systemInfoProvider");
            }
            _systemInfoProvider = systemInfoProvider ?? throw new ArgumentNullException("systemInfoProvider");
            _fileLogger = fileLogger ?? throw new ArgumentNullException("fileLogger");
        }

        public void Initialize()
        {
            if (!ReportingEnabled)
            {
                return;
            }
            // A second call keeps the existing client, so the event handler is not attached twice.
            if (_client != null)
            {
                return;
            }
            _client = CreateClient(AllApplicationsApiKey);
            // Registers AggregateException as a wrapper, so the client reports its inner
            // exceptions instead of the aggregate itself.
            _client.AddWrapperExceptions(typeof(AggregateException));
            _client.SendingMessage += ClientOnSendingMessage;
        }

        private void ClientOnSendingMessage(object sender, RaygunSendingMessageEventArgs e)
        {
            e.Message.Details.UserCustomData = e.Message.Details.UserCustomData ?? new Dictionary<string, object>();
            e.Message.Details.Tags = e.Message.Details.Tags ?? new List<string>();
            lock (_trackingInformationLock)
            {
                foreach (var trackingInformation in _trackingInformation)
                {
                    e.Message.Details.UserCustomData[trackingInformation.Key] = trackingInformation.Value;
                }
            }

            // The file logger must also implement ILogFileManager, or this cast throws
            // InvalidCastException.
            var logFileId = ((ILogFileManager)_fileLogger).CurrentLogFileId;
            if (!string.IsNullOrEmpty(logFileId))
            {
                e.Message.Details.UserCustomData["LogFileId"] = logFileId;
            }

            e.Message.Details.Tags.Add(GetChannelTag());
            e.Message.Details.Tags.Add("platform-" + _systemInfoProvider.PlatformAlias);

            // Only the first UnhandledException tag is renamed, which matches the source- prefix
            // that LogAndReport uses.
            var unhandledExceptionTagIndex = e.Message.Details.Tags.IndexOf("UnhandledException");
            if (unhandledExceptionTagIndex >= 0)
            {
                e.Message.Details.Tags[unhandledExceptionTagIndex] = "source-UnhandledException";
            }
        }

        private string GetChannelTag()
        {
            var channel = _systemInfoProvider.Channel;
            // The match ignores case. Production or PRODUCTION gives channel-production and beta
            // gives channel-beta, while any other channel, such as Nightly, falls back to
            // channel-development.
            if (channel.Equals("Production".ToLowerInvariant(), StringComparison.InvariantCultureIgnoreCase))
            {
                return "channel-production";
            }
            if (channel.Equals("Beta", StringComparison.InvariantCultureIgnoreCase))
            {
                return "channel-beta";
            }
            return "channel-development";
        }

        protected virtual bool ReportingEnabled { get { return true; } }

        public void Identify(string uid, IDictionary<string, string> traits = null)
        {
            if (!ReadyForReporting())
            {
                return;
            }
            _client.User = uid;
            lock (_trackingInformationLock)
            {
                // A fresh dictionary replaces earlier traits entirely. The lock keeps the send
                // hook from iterating the dictionary mid-update.
                _trackingInformation = new Dictionary<string, object>();
                if (traits != null)
                {
                    foreach (var dictionaryEntry in traits)
                    {
                        _trackingInformation.Add(dictionaryEntry.Key, dictionaryEntry.Value);
                    }
                }
            }
            // Non-null traits must contain Email, FirstName and LastName, because the indexer
            // throws KeyNotFoundException for a missing key. FullName becomes "FirstName
            // LastName".
            _client.UserInfo = traits == null
                ? new RaygunIdentifierMessage(uid)
                : new RaygunIdentifierMessage(uid)
                {
                    Email = traits["Email"],
                    FullName = traits["FirstName"] + " " + traits["LastName"],
                    FirstName = traits["FirstName"]
                };

        }

        public void LogAndReport(string source, Exception exception = null, ReportSeverity reportSeverity = ReportSeverity.Error)
        {
            // Written to the local log before the readiness check, so every call is logged even
            // when reporting is off or the client is not initialized.
            TrackingLastFileLogger.Log("LogAndReport called for exception: " + (exception?.ToString() ?? "<null>"), source);

            if (!ReadyForReporting())
            {
                return;
            }

            // Build a custom list of tags to use for managing reports in the Raygun.io web app.
            var tags = new[] { reportSeverity.ToString(), "source-" + source }.ToList();

            // For source Startup with Critical severity the tags are Critical and source-Startup.
            // A null exception sends nothing, and the send runs under the invariant UI culture.
            exception?.DoWith( self => _client.Send(self, tags), CultureInfo.InvariantCulture );
        }

        private bool ReadyForReporting() { return ReportingEnabled && _client != null; }

        protected abstract RaygunClient CreateClient(string apiKey);
    }
}
