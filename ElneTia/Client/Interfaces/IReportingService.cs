using System;
using System.Collections.Generic;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Reporting service.
    /// </summary>
    public interface IReportingService
    {
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Identities the specified uid.
        /// </summary>
        /// <param name="uid">The UID.</param>
        void Identify(string uid, IDictionary<string, string> table = null);

        /// <summary>
        /// Logs the specified text.
        /// </summary>
        /// <param name="source">Text source</param>
        /// <param name="exception">Exception</param>
        /// <param name="reportSeverity">Log severity</param>
        void LogAndReport(string source,
            Exception exception = null,
            ReportSeverity reportSeverity = ReportSeverity.Info);
    }
}
