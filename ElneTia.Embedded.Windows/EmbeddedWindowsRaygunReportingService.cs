/*
 * Windows-embedded Raygun reporter that keeps the shared reporting logic, turns reporting on from
 * the command line and builds a plain Raygun client from the API key.
 */
using Mindscape.Raygun4Net;
using ElneTia.Client.Services;
using ElneTia.Interfaces;
using ElneTia.Client.Interfaces;
using ElneTia.NonPortable;

namespace ElneTia.Embedded.Windows
{
    public class EmbeddedWindowsRaygunReportingService : RaygunReportingService
    {
        public EmbeddedWindowsRaygunReportingService(ISystemInfoProvider systemInfoProvider, IFileLogger fileLogger)
            : base(systemInfoProvider, fileLogger)
        {

        }

        /// <summary>
        /// This is read on every check, so Program.CommandLineArgs must be assigned before any
        /// reporting call.
        /// </summary>
        protected override bool ReportingEnabled { get { return Program.CommandLineArgs.EnableRaygun; } }

        protected override RaygunClient CreateClient(string apiKey)
        {
            return new RaygunClient(apiKey);
        }
    }
}
