/*
 * Builds Kinetic Smart Control devices on the Bluegiga adapter; recognizing the device comes from
 * the inherited detector, creating it uses the scheduler given at construction.
 */
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Blue.DeviceDetectors;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
    public class KineticSmartControlFactory : KineticSmartControlDetector, IBluegigaDeviceFactory
    {
        private readonly IDeviceScheduler _deviceScheduler;

        public KineticSmartControlFactory(IDeviceScheduler deviceScheduler)
        {
            _deviceScheduler = deviceScheduler;
        }

        /// <summary>
        /// Uses the advertised name, or a fixed name when the advertisement carries none.
        /// </summary>
        public AbstractBluegigaDevice Create(string id, AdvertisingData advertisingData, DeviceService deviceService, IBluegigaAdapter hardwareConnector)
            => new KineticSmartControl(id, advertisingData.Name ?? "Kinetic Smart Control", deviceService, hardwareConnector, _deviceScheduler);
    }
}
