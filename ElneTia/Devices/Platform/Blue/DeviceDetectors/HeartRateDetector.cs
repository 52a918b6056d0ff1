/*
 * Detector at Generic priority that accepts any device with an advertised service mapped to "hr".
 * The name is not used.
 */
using System.Linq;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.Bluetooth;

namespace ElneTia.Devices.Platform.Blue.DeviceDetectors
{
    public class HeartRateDetector : IDeviceDetector
    {
        public int Priority => (int)DeviceFactoryPriority.Generic;

        public bool NeedsMoreInformation(AdvertisingData advertisingData)
        {
            return false;  //can create based solely on services
        }

        public bool CanCreate(AdvertisingData advertisingData)
        {
            // Any service mapping to "hr" is enough. Other services alongside it do not prevent a
            // match.
            return advertisingData.Services.Select(Helper.GetDeviceTypeByServiceId).Any(x => x == "hr");
        }
    }
}
