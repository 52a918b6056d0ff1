/*
 * Builds Emotion device objects from advertising data, handing each one the scheduler supplied
 * when the factory was constructed.
 */
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Blue.DeviceDetectors;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    [Preserve(AllMembers = true)]
    public class EmotionFactory : EmotionDetector, IBluetoothDeviceFactory
    {
        private readonly IDeviceScheduler _deviceScheduler;

        public EmotionFactory(IDeviceScheduler deviceScheduler)
        {
            _deviceScheduler = deviceScheduler;
        }

        public AbstractBluetoothDevice Create(string id, AdvertisingData advertisingData, DeviceService deviceService, IBluetoothAdapter hardwareConnector)
        {
            // If the advertisement has no name, a fixed display name is used, but the raw and
            // possibly null advertised name is still passed as advertisingName.
            return new Emotion(id, advertisingData.Name ?? "E-Motion Rollers", advertisingData.Name, deviceService, hardwareConnector, _deviceScheduler);
        }
    }
}
