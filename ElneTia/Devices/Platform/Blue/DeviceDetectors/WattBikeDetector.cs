/*
 * Detector, one above BrandProtocol, that decides on the advertised name alone.
 */
using ElneTia.Devices.Platform.Bluetooth;

namespace ElneTia.Devices.Platform.Blue.DeviceDetectors
{
    public class WattBikeDetector : IDeviceDetector
    {
        public int Priority => ((int)ElneTia.Devices.Client.Interfaces.Enum.DeviceFactoryPriority.BrandProtocol) + 1;

        public bool NeedsMoreInformation(AdvertisingData advertisingData)
        {
            return false;
        }

        public bool CanCreate(AdvertisingData advertisingData)
        {
            // Only a name starting with "wattbikepm", ignoring case, matches. Services are not
            // checked.
            return advertisingData.Name != null
                && advertisingData.Name.ToLower().StartsWith("wattbikepm");
        }
    }
}
