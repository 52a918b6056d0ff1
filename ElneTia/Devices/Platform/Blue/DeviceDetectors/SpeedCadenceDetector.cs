/*
 * Detector at Generic priority that accepts a device when any advertised service maps to "spcd".
 */
using System.Linq;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.Bluetooth;

namespace ElneTia.Devices.Platform.Blue.DeviceDetectors
{
    public class SpeedCadenceDetector : IDeviceDetector
    {
        public int Priority => (int)DeviceFactoryPriority.Generic;

        public bool NeedsMoreInformation(AdvertisingData advertisingData)
        {
            //required to name
            return false;
        }

        public bool CanCreate(AdvertisingData advertisingData)
        {
            // A null advertisingData or Services list falls through to false.
            return (advertisingData?.Services?.Select(Helper.GetDeviceTypeByServiceId).Any(x => x == "spcd")) ?? false;
        }
    }
}
