using Mindscape.Raygun4Net;
using ElneTia.Client.Services;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Start
{
    /// <summary>
    /// Stands in for the WPF client's crash reporting, as the device services have theirs: reports
    /// go to the Raygun client (the stand-in in stubs/ sends nothing and writes them to the trace
    /// log).
    /// </summary>
    public class DesktopRaygunReportingService : RaygunReportingService
    {
        public DesktopRaygunReportingService(ISystemInfoProvider systemInfoProvider, IFileLogger fileLogger)
            : base(systemInfoProvider, fileLogger)
        {
        }

        protected override RaygunClient CreateClient(string apiKey)
        {
            return new RaygunClient(apiKey);
        }
    }
}
