/*
 * Creates WattBike devices for peripherals that the inherited WattBikeDetector recognises, passing
 * along the scheduler given at construction.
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
    public class WattBikeFactory : WattBikeDetector, IBluegigaDeviceFactory
    {
        private readonly IDeviceScheduler _deviceScheduler;

        public WattBikeFactory(IDeviceScheduler deviceScheduler)
        {
            _deviceScheduler = deviceScheduler;
        }
        
        [UsedImplicitly]
        public AbstractBluegigaDevice Create(string id, AdvertisingData advertisingData, DeviceService deviceService, IBluegigaAdapter hardwareAdapter)
        {
            // The advertised name is passed through as-is, with no default substituted, so a null
            // name reaches WattBike unchanged.
            return new WattBike(id, advertisingData.Name, deviceService, hardwareAdapter, _deviceScheduler);
        }
    }
}
