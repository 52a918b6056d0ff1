/*
 * Creates KineticSmartControl devices for Bluetooth discovery, inheriting its detection behaviour
 * from KineticSmartControlDetector and supplying the stored device scheduler to each device it
 * builds.
 */
using ElneTia.Interfaces.Attributes;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Blue.DeviceDetectors;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    [Preserve(AllMembers = true)]
    public class KineticSmartControlFactory : KineticSmartControlDetector, IBluetoothDeviceFactory
    {
        private readonly IDeviceScheduler _deviceScheduler;
        
        public KineticSmartControlFactory(IDeviceScheduler deviceScheduler)
        {
            _deviceScheduler = deviceScheduler;
        }
        
        public AbstractBluetoothDevice Create(string id, AdvertisingData advertisingData,
            DeviceService deviceService, IBluetoothAdapter hardwareAdapter)
        {
            var name = advertisingData.Name;
            // The display name falls back to a fixed label when the advertisement carries no name,
            // while the raw advertised name, possibly null, is passed through separately.
            return new KineticSmartControl(id,name ?? "Kinetic Smart Control" , advertisingData.Name,
                deviceService, hardwareAdapter, _deviceScheduler);
        }
    }
}
