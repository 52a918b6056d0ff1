/*
 * Builds a PhysicalDeviceModel for a single device by passing along one fixed set of shared
 * services. The constructor checks all eight dependencies once, so Create needs no null checks of
 * its own. Every model made by one factory gets the same service instances, and only the device
 * argument changes between calls.
 */
using System;
using ElneTia.Client.Desktop.Interfaces;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Models
{
    public class PhysicalDeviceModelFactory : IPhysicalDeviceModelFactory
    {
        /// <summary>
        /// Throws ArgumentNullException for the first null argument, in the order checked below; on
        /// failure no factory object is returned.
        /// </summary>
        public PhysicalDeviceModelFactory(IDeviceService deviceService,
                                          IDeviceDiscoveryTracking deviceDiscoveryTracking,
                                          IDeviceController deviceController,
                                          IMemberService memberService,
                                          IUnitOfWork unitOfWork,
                                          IModelCache<TrainerSettingsModel> settingsCache,
                                          ITrainerModeManager trainerModeManager,
                                          IDevicePersistence devicePersistence)
        {
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _deviceDiscoveryTracking = deviceDiscoveryTracking ?? throw new ArgumentNullException(nameof(deviceDiscoveryTracking));
            _deviceController = deviceController ?? throw new ArgumentNullException(nameof(deviceController));
            _memberService = memberService ?? throw new ArgumentNullException(nameof(memberService));
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
            _settingsCache = settingsCache ?? throw new ArgumentNullException(nameof(settingsCache));
            _trainerModeManager = trainerModeManager ?? throw new ArgumentNullException(nameof(trainerModeManager));
            _devicePersistence = devicePersistence ?? throw new ArgumentNullException(nameof(devicePersistence));
        }

        /// <summary>
        /// Returns a new model on every call without caching, so two calls for the same device give
        /// two separate models that share these services. The device is not null-checked here, and
        /// the arguments follow the PhysicalDeviceModel constructor's parameter order.
        /// </summary>
        public PhysicalDeviceModel Create(IDevice device)
        {
            return new PhysicalDeviceModel(device,
                                           _deviceService,
                                           _deviceDiscoveryTracking,
                                           _deviceController,
                                           _memberService,
                                           _unitOfWork,
                                           _settingsCache,
                                           _trainerModeManager,
                                           _devicePersistence);
        }

        /// <summary>
        /// Set once in the constructor and never reassigned, so every created model shares these
        /// instances.
        /// </summary>
        private readonly IDeviceController _deviceController;
        private readonly IDeviceService _deviceService;
        private readonly IDeviceDiscoveryTracking _deviceDiscoveryTracking;
        private readonly IDevicePersistence _devicePersistence;
        private readonly IMemberService _memberService;
        private readonly IModelCache<TrainerSettingsModel> _settingsCache;
        private readonly ITrainerModeManager _trainerModeManager;
        private readonly IUnitOfWork _unitOfWork;
    }
}
