/*
 * Creates Tacx devices for discovered BLE peripherals. Detection comes from the inherited
 * TacxDetector, and each device is given the scheduler and action tracker held here.
 */
using JetBrains.Annotations;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Blue.DeviceDetectors;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
    [Preserve(AllMembers = true)]
    public class TacxFactory : TacxDetector, IBluegigaDeviceFactory
    {
        private readonly IDeviceScheduler _deviceScheduler;
        private readonly ElneTia.Interfaces.IActionTracker _actionTracker;
        
        public TacxFactory(IDeviceScheduler deviceScheduler, ElneTia.Interfaces.IActionTracker actionTracker)
        {
            _deviceScheduler = deviceScheduler;
            _actionTracker = actionTracker;
        }

        [UsedImplicitly]
        public AbstractBluegigaDevice Create(string id, AdvertisingData advertisingData, DeviceService deviceService, IBluegigaAdapter hardwareAdapter)
        {
            // An advertisement without a name gets "Tacx Smart Trainer". The inherited
            // UsesTacxNeoSpecialBehavior check chooses between the NEO and legacy speed paths in
            // Tacx.
            return new Tacx(id, advertisingData.Name ?? "Tacx Smart Trainer", deviceService, hardwareAdapter, _deviceScheduler, UsesTacxNeoSpecialBehavior(advertisingData), _actionTracker);
        }
    }
}
