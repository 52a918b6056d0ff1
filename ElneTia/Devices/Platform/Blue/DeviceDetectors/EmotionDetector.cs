/*
 * Detector that ranks one above BrandProtocol and accepts a device only when a service maps to
 * "pw" and its name is exactly "e-motion", ignoring case.
 */
using System.Linq;
using ElneTia.Devices.Platform.Bluetooth;

namespace ElneTia.Devices.Platform.Blue.DeviceDetectors
{
    public class EmotionDetector : IDeviceDetector
    {
        public int Priority => ((int)ElneTia.Devices.Client.Interfaces.Enum.DeviceFactoryPriority.BrandProtocol) + 1;

        public bool NeedsMoreInformation(AdvertisingData advertisingData)
        {
            // name is required
            return false;
        }

        public bool CanCreate(AdvertisingData advertisingData)
        {
            // A null name never matches. Both conditions are tested inside Any, so a matching name
            // with no "pw" service is rejected.
            return advertisingData.Services.Select(Helper.GetDeviceTypeByServiceId)
                .Any(x => x == "pw" && advertisingData.Name?.ToLowerInvariant() == "e-motion");
        }
    }
}
