/*
 * Builds a trainer device for a discovered unit. An advertised name of exactly KU, case-sensitive,
 * gets a dedicated subclass, and any other name, null included, gets the general trainer class.
 */
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Blue.DeviceDetectors;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
   [Preserve(AllMembers = true)]
    public class EliteFactory : EliteDetector, IBluetoothDeviceFactory
    {
        #region Private Members
        private readonly IDeviceScheduler _deviceScheduler;
        #endregion
        #region Construction
        public EliteFactory(IDeviceScheduler deviceScheduler)
        {
           _deviceScheduler = deviceScheduler;
        }

        
        public AbstractBluetoothDevice Create(
            string id, 
            AdvertisingData advertisingData,
            DeviceService deviceService, 
            IBluetoothAdapter hardwareConnector)
        {
           if (advertisingData.Name == "KU")
           {
              return new EliteKura(id, advertisingData.Name, advertisingData.Name, deviceService, hardwareConnector, _deviceScheduler);
           }
           else
           {
              // The display name falls back to a fixed label when no name is advertised, while the
              // advertised name itself is passed through unchanged, even when null.
              return new Elite(id, advertisingData.Name ?? "Elite Trainer", advertisingData.Name, deviceService, hardwareConnector, _deviceScheduler);
           }
        }
        #endregion
    }
}
