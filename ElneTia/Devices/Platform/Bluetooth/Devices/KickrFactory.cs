/*
 * Builds trainer device objects for the Bluetooth layer, giving every created device the same
 * device scheduler that the factory was constructed with.
 */
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Blue.DeviceDetectors;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    [Preserve(AllMembers = true)]
    public class KickrFactory :
        KickrDetector, IBluetoothDeviceFactory
    {
        readonly IDeviceScheduler _deviceScheduler;

        public KickrFactory(IDeviceScheduler deviceScheduler)
        {
            _deviceScheduler = deviceScheduler;
        }

        public AbstractBluetoothDevice Create(string id, AdvertisingData advertisingData,
            DeviceService deviceService, IBluetoothAdapter hardwareConnector)
        {
            // The display name falls back to a fixed string when the advertisement carries no
            // name, while the advertising name is passed through unchanged and may be null.
            return new Kickr(id,
                advertisingData.Name ?? "Wahoo KICKR",
                advertisingData.Name, deviceService, hardwareConnector,
                _deviceScheduler);
        }
    }
}
