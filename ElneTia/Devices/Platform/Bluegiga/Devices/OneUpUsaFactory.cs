/*
 * Builds OneUpUsa devices for the Bluegiga platform, inheriting from OneUpUsaDetector and passing
 * each created device the scheduler given to this factory's constructor.
 */
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Blue.DeviceDetectors;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
    public class OneUpUsaFactory : OneUpUsaDetector, IBluegigaDeviceFactory
    {
        private readonly IDeviceScheduler _deviceScheduler;

        public OneUpUsaFactory(IDeviceScheduler deviceScheduler)
        {
            _deviceScheduler = deviceScheduler;
        }

        /// <summary>
        /// When the advertising data has no name, the device is named "1UpUsa" instead, so it never
        /// receives a null name.
        /// </summary>
        public AbstractBluegigaDevice Create(string id, AdvertisingData advertisingData, DeviceService deviceService, IBluegigaAdapter hardwareConnector)
            => new OneUpUsa(id, advertisingData.Name ?? "1UpUsa", deviceService, hardwareConnector, _deviceScheduler);
    }
}
