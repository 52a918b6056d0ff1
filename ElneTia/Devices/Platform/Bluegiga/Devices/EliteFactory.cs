/*
 * Picks the trainer class for an advertisement. One exact two-letter name gets EliteKura, and
 * every other name gets Elite, with a default display name when the advertisement has none.
 */
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Blue.DeviceDetectors;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
    public class EliteFactory : EliteDetector, IBluegigaDeviceFactory
    {
        private readonly IDeviceScheduler _deviceScheduler;

        public EliteFactory(IDeviceScheduler deviceScheduler)
        {
            _deviceScheduler = deviceScheduler;
        }

        public AbstractBluegigaDevice Create(string id, AdvertisingData advertisingData, DeviceService deviceService, IBluegigaAdapter hardwareConnector)
        {
            // The comparison is exact and case-sensitive, and a null name falls through to Elite.
            if (advertisingData.Name == "KU")
            {
                return new EliteKura(id, advertisingData.Name, deviceService, hardwareConnector, _deviceScheduler);
            }

            return new Elite(id, advertisingData.Name ?? "Elite Trainer", deviceService, hardwareConnector, _deviceScheduler);
        }
    }
}
