/*
 * Creates InRide trainer devices for the detection logic inherited from InrideDetector, passing
 * each one the IDeviceScheduler supplied at construction.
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
    public class InrideFactory : InrideDetector, IBluetoothDeviceFactory
    {
        private readonly IDeviceScheduler _deviceScheduler;

        public InrideFactory(IDeviceScheduler deviceScheduler)
        {
            _deviceScheduler = deviceScheduler;
        }

        public AbstractBluetoothDevice Create(string id, AdvertisingData advertisingData, DeviceService deviceService, IBluetoothAdapter hardwareConnector)
        {
            // A null advertised name yields the display name "Kinetic inRide", while the
            // advertised name itself is passed through unchanged, possibly null.
            return new InRide(id, advertisingData.Name ?? "Kinetic inRide", advertisingData.Name, deviceService, hardwareConnector, _deviceScheduler);
        }
    }
}
