/*
 * Builds the power device for an advertisement by testing its lower-cased name against a fixed
 * sequence of rules and returning from the first match. Two exact names and three prefixes each
 * pick a display name, a device class and whether power is doubled. Any other name, including a
 * missing one, gets a plain CyclingPower without doubling.
 */
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Blue.DeviceDetectors;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
    public class CyclingPowerFactory : CyclingPowerDetector, IBluegigaDeviceFactory
    {
        private readonly IDeviceScheduler _deviceScheduler;

        public CyclingPowerFactory(IDeviceScheduler deviceScheduler)
        {
            _deviceScheduler = deviceScheduler;
        }

        public AbstractBluegigaDevice Create(string id, AdvertisingData advertisingData, DeviceService deviceService,
            IBluegigaAdapter hardwareConnector)
        {
            // With no advertised name this is null, every comparison below is false, and the
            // fallback creates a device under the default display name.
            var lowerCaseName = advertisingData.Name?.ToLowerInvariant();

            if (lowerCaseName == "powertap p1.l")
            {
                return new CyclingPower(id, "PowerTap P1", deviceService, hardwareConnector, SensorType.AntBike, DeviceCategory.Power, _deviceScheduler, doublePower: true);
            }

            if (lowerCaseName == "powertap.l")
            {
                return new CyclingPower(id, "PowerTap P2", deviceService, hardwareConnector, SensorType.AntBike, DeviceCategory.Power, _deviceScheduler, doublePower: true);
            }

            // The ?. operator yields null on a null name, and == true turns that into false
            // instead of throwing.
            if (lowerCaseName?.StartsWith("polar pwr") == true)
            {
                return new CyclingPower(id, "Polar PWR", deviceService, hardwareConnector, SensorType.AntBike,
                    DeviceCategory.Power, _deviceScheduler, true);
            }

            // This prefix yields the Assioma class rather than CyclingPower, still with power
            // doubled.
            if (lowerCaseName?.StartsWith("assioma") == true)
            {
                return new Assioma(id, "Favero Assioma", deviceService, hardwareConnector, SensorType.AntBike,
                    DeviceCategory.Power, _deviceScheduler, doublePower: true);
            }

            if (lowerCaseName?.StartsWith("4il") == true)
            {
                return new CyclingPower(id, "4iiii Precision Pro", deviceService, hardwareConnector, SensorType.AntBike, DeviceCategory.Power, _deviceScheduler);
            }

            // The fallback keeps the advertised name in its original casing, not the lower-cased
            // copy used for matching.
            return new CyclingPower(id, advertisingData.Name ?? "Power Meter", deviceService, hardwareConnector, SensorType.AntBike, DeviceCategory.Power, _deviceScheduler);
        }
    }
}
