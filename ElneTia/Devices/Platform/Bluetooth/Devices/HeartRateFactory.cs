/*
 * Creates HeartRate devices for the detection logic inherited from HeartRateDetector, handing each
 * one the IDeviceScheduler supplied at construction.
 */
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Blue.DeviceDetectors;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    [Preserve(AllMembers = true)]
    public class HeartRateFactory : HeartRateDetector, IBluetoothDeviceFactory
    {
        private readonly IDeviceScheduler _deviceScheduler;

        public HeartRateFactory(IDeviceScheduler deviceScheduler)
        {
            _deviceScheduler = deviceScheduler;
        }

        public AbstractBluetoothDevice Create(string id, AdvertisingData advertisingData, DeviceService deviceService, IBluetoothAdapter hardwareConnector)
        {
            // The advertised name may be null. The display name then falls back to "Heart Rate",
            // while the raw, possibly null, advertised name is still passed as advertisingName.
            return new HeartRate(id, deviceService, hardwareConnector, advertisingData.Name ?? "Heart Rate", advertisingData.Name, SensorType.Heartrate, DeviceCategory.HeartRate, _deviceScheduler);
        }
    }
}
