/*
 * Builds trainer devices for the Bluegiga adapter from detected advertisements. Detection comes
 * from the inherited detector, and each device receives the scheduler this factory was constructed
 * with.
 */
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using IDeviceScheduler = ElneTia.Devices.Client.Interfaces.IDeviceScheduler;
using AdvertisingData = ElneTia.Devices.Platform.Blue.AdvertisingData;
using IBluegigaAdapter = ElneTia.Devices.Platform.Bluegiga.Interfaces.IBluegigaAdapter;
using KickrDetector = ElneTia.Devices.Platform.Blue.DeviceDetectors.KickrDetector;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
    public class KickrFactory : KickrDetector, IBluegigaDeviceFactory
    {
	    private readonly IDeviceScheduler _deviceScheduler;

        public KickrFactory(IDeviceScheduler deviceScheduler)
        {
	        _deviceScheduler = deviceScheduler;
        }

        /// <summary>
        /// Uses the advertised name, or a fixed default name when the advertisement has none.
        /// </summary>
        public AbstractBluegigaDevice Create(string id, AdvertisingData advertisingData, DeviceService deviceService, IBluegigaAdapter hardwareConnector)
            => new Kickr(id, advertisingData.Name ?? "Wahoo KICKR", deviceService, hardwareConnector, _deviceScheduler);
    }
}
