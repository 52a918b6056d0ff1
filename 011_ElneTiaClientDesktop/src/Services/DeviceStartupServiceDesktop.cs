using ElneTia.Client.Desktop.Repositories;
using ElneTia.Client.Services;

namespace ElneTia.Client.Desktop.Services
{
    /// <summary>
    /// Desktop variant that only adds a member cache accessor to the base startup service.
    /// </summary>
    public class DeviceStartupServiceDesktop : DeviceStartupService
    {
        protected MemberModelCache MemberModelCache { get; }
    }
}
