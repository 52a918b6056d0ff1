/*
 * Builds InRideTwo devices for the Bluegiga adapter, reusing the detector base and giving every
 * device the scheduler held since construction.
 */
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Blue.DeviceDetectors;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
    public class InRideTwoFactory : InRideTwoDetector, IBluegigaDeviceFactory
    {
        private readonly IDeviceScheduler _deviceScheduler;

        public InRideTwoFactory(IDeviceScheduler deviceScheduler)
        {
            _deviceScheduler = deviceScheduler;
        }

        public AbstractBluegigaDevice Create(string id, AdvertisingData advertisingData, DeviceService deviceService, IBluegigaAdapter hardwareAdapter)
        {
            // Uses a fixed display name when the advertising data carries no name.
            return new InRideTwo(id, advertisingData.Name ?? "Kinetic inRide", deviceService, hardwareAdapter, _deviceScheduler);
        }
    }
}
