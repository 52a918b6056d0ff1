using System;
using ElneTia.Client.Desktop.Repositories;
using ElneTia.Client.Services;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Utilities;
using ReactiveUI;
using IMessageBus = ElneTia.Client.Interfaces.IMessageBus;

namespace ElneTia.Client.Desktop.Services
{
    /// <summary>
    /// Desktop variant that adds a member cache accessor to the base startup service; the signed-in
    /// member's wheel circumference and weight follow to the device controller, also when the profile
    /// or settings change them.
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
            Register(memberModelCache.WhenAnyValue(cache => cache.Current.WheelCircumference).Subscribe(wheel => deviceController.SetWheelCircumference(wheel)),
                memberModelCache.WhenAnyValue(cache => cache.Current.WeightKg).Subscribe(deviceController.SetRiderWeight));
        }

        protected MemberModelCache MemberModelCache { get; }
    }
}
