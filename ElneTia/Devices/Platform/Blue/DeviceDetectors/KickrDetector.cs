/*
 * Detector, one above BrandProtocol, that accepts devices with a "pw" service whose name contains
 * "kickr" anywhere, ignoring case.
 */
using System.Linq;
using ElneTia.Devices.Platform.Bluetooth;

namespace ElneTia.Devices.Platform.Blue.DeviceDetectors
{
    public class KickrDetector : IDeviceDetector
    {
        public int Priority => ((int)ElneTia.Devices.Client.Interfaces.Enum.DeviceFactoryPriority.BrandProtocol) + 1;

        public bool NeedsMoreInformation(AdvertisingData advertisingData)
        {
            return false;  //does not want or need more data
        }

        public bool CanCreate(AdvertisingData advertisingData)
        {
            // The "== true" comparison turns the null result for a missing name into false.
            return advertisingData.Services.Select(Helper.GetDeviceTypeByServiceId)
                .Any(x => x == "pw" && advertisingData.Name?.ToLowerInvariant().Contains("kickr") == true);
        }
    }
}
