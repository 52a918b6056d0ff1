/*
 * Builds an Ftms trainer for a device found by the inherited FtmsDetector, passing along the
 * scheduler supplied at construction.
 */
using Newtonsoft.Json;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Blue.DeviceDetectors;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    [Preserve(AllMembers = true)]
    public class FtmsFactory : FtmsDetector, IBluetoothDeviceFactory
    {
        private readonly IDeviceScheduler _deviceScheduler;

        public FtmsFactory(IDeviceScheduler deviceScheduler)
        {
            _deviceScheduler = deviceScheduler;
        }

        public AbstractBluetoothDevice Create(
            string id,
            AdvertisingData advertisingData,
            DeviceService deviceService,
            IBluetoothAdapter hardwareConnector)
        {
            // Without an advertised name, the display name falls back to "Fitness Machine", which
            // matches none of Ftms's circumference codes, while advertisingName stays null.
            return new Ftms(
                id,
                advertisingData.Name ?? "Fitness Machine",
                advertisingData.Name,
                deviceService,
                hardwareConnector,
                _deviceScheduler);
        }
    }
}
