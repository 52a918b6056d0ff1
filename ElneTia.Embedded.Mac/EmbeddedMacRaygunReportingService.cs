/*
 * Adapts the shared Raygun reporting service to the embedded Mac host, switching reporting on from
 * a command-line flag and obtaining its client through Raygun's static attach call.
 */
using Mindscape.Raygun4Net;

using ElneTia.Client.Services;
using ElneTia.Interfaces;

namespace ElneTia.Embedded.Mac
{
    public class EmbeddedMacRaygunReportingService : RaygunReportingService
    {
        public EmbeddedMacRaygunReportingService(ISystemInfoProvider systemInfoProvider, IFileLogger fileLogger)
            :base(systemInfoProvider, fileLogger)
        {
        }

        protected override bool ReportingEnabled
        {
            get { return MainClass.CommandLineArguments.EnableRaygun; }
        }

        protected override RaygunClient CreateClient(string apiKey)
        {
            // Attach must run first so that Current holds a client for this key.
            RaygunClient.Attach(apiKey);
            
            return RaygunClient.Current;
        }
    }
}
