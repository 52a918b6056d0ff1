using ElneTia.Interfaces.Attributes;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Blue.DeviceDetectors;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
#if !UNITY_5_3_OR_NEWER
    [Preserve(AllMembers = true)]
#endif
    public class OneUpUsaFactory : OneUpUsaDetector, IBluetoothDeviceFactory
    {
        private readonly IDeviceScheduler _deviceScheduler;

        public OneUpUsaFactory(IDeviceScheduler deviceScheduler)
        {
            _deviceScheduler = deviceScheduler;
        }

        public AbstractBluetoothDevice Create(string id, AdvertisingData advertisingData, DeviceService deviceService, IBluetoothAdapter hardwareConnector)
        {
            return new OneUpUsa(id, advertisingData.Name ?? "1UpUsa", advertisingData.Name, deviceService, hardwareConnector, _deviceScheduler);
        }
    }
}
