/*
 * Picks which device object to build for a discovered power sensor by matching its advertised name
 * against a fixed set of exact names and prefixes. The name is first lowercased with the invariant
 * culture. Branches are checked in order and the first match wins; the matching branch sets the
 * display name and whether power readings are doubled. One prefix produces a dedicated subclass
 * instead of the generic one. A null or unmatched name falls through to a generic device named
 * after the advertisement, and every device receives the scheduler given to the constructor.
 */
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Blue.DeviceDetectors;
using ElneTia.Interfaces.Attributes;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    /// <summary>
    /// The attribute marks all members to be kept when unused-code trimming runs.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class CyclingPowerFactory : CyclingPowerDetector, IBluetoothDeviceFactory
    {
        #region Private Members
        private readonly IDeviceScheduler _deviceScheduler;
        #endregion
        #region Construction
        public CyclingPowerFactory(IDeviceScheduler deviceScheduler)
        {
           _deviceScheduler = deviceScheduler;
        }
        #endregion

        public AbstractBluetoothDevice Create(
            string id,
            AdvertisingData advertisingData,
            DeviceService deviceService,
            IBluetoothAdapter hardwareConnector)
        {
            // If the name is missing this is null, so the equality tests fail and each StartsWith
            // check becomes null == true, which is false. The null name therefore reaches the
            // final branch.
            var advertisingDataNameLower = advertisingData.Name?.ToLowerInvariant();

            // Comparisons use the lowercased copy, so an advertised name that differs only in
            // letter case still matches. Exact matches are tested before the prefix matches.
            if (advertisingDataNameLower == "powertap p1.l")
            {
                // The first three branches all request doubled power.
                return new CyclingPower(
                    deviceId: id,
                    name: "PowerTap P1",
                    advertisingName: advertisingData.Name,
                    deviceService: deviceService,
                    hardwareConnector: hardwareConnector,
                    sensorType: SensorType.Power,
                    deviceCategory: DeviceCategory.Power,
                    doublePower: true,
                    deviceScheduler: _deviceScheduler);
            }
            else if (advertisingDataNameLower == "powertap.l")
            {
                return new CyclingPower(
                    deviceId: id,
                    name: "PowerTap P2",
                    advertisingName: advertisingData.Name,
                    deviceService: deviceService,
                    hardwareConnector: hardwareConnector,
                    sensorType: SensorType.Power,
                    deviceCategory: DeviceCategory.Power,
                    doublePower: true,
                    deviceScheduler: _deviceScheduler);
            }
            else if (advertisingDataNameLower?.StartsWith("polar pwr") == true)
            {
                return new CyclingPower(
                    deviceId: id,
                    name: "Polar PWR",
                    advertisingName: advertisingData.Name,
                    deviceService: deviceService,
                    hardwareConnector: hardwareConnector,
                    sensorType: SensorType.Power,
                    deviceCategory: DeviceCategory.Power,
                    doublePower: true,
                    deviceScheduler: _deviceScheduler);
            }
            else if (advertisingDataNameLower?.StartsWith("assioma") == true)
            {
                // Builds a dedicated subclass instead of the generic class, using positional
                // arguments. It passes true in the position where the generic constructor takes
                // doublePower.
                return new Assioma(
                    id,
                    "Favero Assioma",
                    advertisingData.Name,
                    deviceService,
                    hardwareConnector,
                    SensorType.Power,
                    DeviceCategory.Power,
                    true,
                    _deviceScheduler);
            }
            else if (advertisingDataNameLower?.StartsWith("4il") == true)
            {
                // This prefix keeps readings as reported, with doublePower false.
                return new CyclingPower(
                    deviceId: id,
                    name: "4iiii Precision Pro Power Meter",
                    advertisingName: advertisingData.Name,
                    deviceService: deviceService,
                    hardwareConnector: hardwareConnector,
                    sensorType: SensorType.Power,
                    deviceCategory: DeviceCategory.Power,
                    doublePower: false,
                    deviceScheduler: _deviceScheduler);
            }
            else
            {
                // Fallback: the advertised name in its original case becomes the display name, or
                // a default label when no name was advertised.
                return new CyclingPower(
                    deviceId: id,
                    name: advertisingData.Name ?? "Power Meter",
                    advertisingName: advertisingData.Name,
                    deviceService: deviceService,
                    hardwareConnector: hardwareConnector,
                    sensorType: SensorType.Power,
                    deviceCategory: DeviceCategory.Power,
                    doublePower: false,
                    deviceScheduler: _deviceScheduler);
            }
        }

    }
}
