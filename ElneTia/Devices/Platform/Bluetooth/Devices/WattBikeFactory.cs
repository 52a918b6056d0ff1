/*
 * Creates WattBike devices from advertisements, handing each the scheduler supplied at
 * construction.
 */
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Blue.DeviceDetectors;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    [Preserve(AllMembers = true)]
    public class WattBikeFactory : WattBikeDetector, IBluetoothDeviceFactory
    {
        private readonly IDeviceScheduler _deviceScheduler;

        public WattBikeFactory(IDeviceScheduler deviceScheduler)
        {
            _deviceScheduler = deviceScheduler;
        }

        public AbstractBluetoothDevice Create(string id, AdvertisingData advertisingData, Client.DeviceService deviceService, IBluetoothAdapter hardwareAdapter)
        {
            // The advertised name serves as both the display name and the advertising name with no
            // fallback, so a null name reaches WattBike unchanged.
            return new WattBike(id, advertisingData.Name, advertisingData.Name, deviceService, hardwareAdapter, _deviceScheduler);
        }
    }
}
