/*
 * Creates Ftms devices for the Bluegiga adapter, handing each one the scheduler given to the
 * factory, and inherits the rest of its behavior from FtmsDetector.
 */
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Blue.DeviceDetectors;
using ElneTia.Devices.Platform.BLE.Interfaces;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
	[Preserve(AllMembers = true)]
	public class FtmsFactory : FtmsDetector, IBluegigaDeviceFactory
    {
	    private readonly IDeviceScheduler _deviceScheduler;

        public FtmsFactory(IDeviceScheduler deviceScheduler)
        {
	        _deviceScheduler = deviceScheduler;
        }

        public AbstractBluegigaDevice Create(string id, AdvertisingData advertisingData, DeviceService deviceService, IBluegigaAdapter hardwareConnector)
        {
            // An advertisement without a name yields a device called "Fitness Machine".
            return new Ftms(id, advertisingData.Name ?? "Fitness Machine", deviceService, hardwareConnector, _deviceScheduler);
        }
    }
}
