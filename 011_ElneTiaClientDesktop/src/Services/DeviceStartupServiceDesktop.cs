using ElneTia.Client.Desktop.Repositories;
using ElneTia.Client.Services;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Utilities;

namespace ElneTia.Client.Desktop.Services
{
    /// <summary>
    /// Desktop variant that only adds a member cache accessor to the base startup service.
    /// </summary>
    public class DeviceStartupServiceDesktop : DeviceStartupService
    {
        public DeviceStartupServiceDesktop(IDeviceController deviceController, IDeviceLifecycleController deviceLifecycleController,
            IDeviceService deviceService, IDeviceDiscoveryTracking deviceDiscoveryTracking, IFileLogger logger, IMemberService memberService,
            IMessageBus messageBus, ISchedulerProvider schedulerProvider, IUnitOfWork unitOfWork, IDevicePersistence devicePersistence,
            IDeviceAutoconnector deviceAutoconnector, MemberModelCache memberModelCache)
            : base(deviceController, deviceLifecycleController, deviceService, deviceDiscoveryTracking, logger, memberService,
                   messageBus, schedulerProvider, unitOfWork, devicePersistence, deviceAutoconnector)
        {
            MemberModelCache = memberModelCache;
        }

        protected MemberModelCache MemberModelCache { get; }
    }
}
