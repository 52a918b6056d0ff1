/*
 * Builds a SpeedCadence device for advertisements accepted by SpeedCadenceDetector, using
 * "Speed/Cadence" as the name when the advertisement has none.
 */
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Blue.DeviceDetectors;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
    public class SpeedCadenceFactory : SpeedCadenceDetector, IBluegigaDeviceFactory
    {
        private readonly IDeviceScheduler _deviceScheduler;

        public SpeedCadenceFactory(IDeviceScheduler deviceScheduler)
        {
            _deviceScheduler = deviceScheduler;
        }

        public AbstractBluegigaDevice Create(string id, AdvertisingData advertisingData, DeviceService deviceService, IBluegigaAdapter hardwareConnector)
        {
            // SpeedCadence takes the name after the adapter, unlike PowerBeamPro; sensor type and
            // category are fixed to SpeedCadence.
            return new SpeedCadence(id, deviceService, hardwareConnector, advertisingData.Name ?? "Speed/Cadence",
                SensorType.SpeedCadence, DeviceCategory.SpeedCadence, _deviceScheduler);
        }
    }
}
