/*
 * Detector, one above BrandProtocol, that accepts devices with a "pw" service whose name contains
 * "1upusa" anywhere, ignoring case.
 */
using System.Linq;
using ElneTia.Devices.Platform.Bluetooth;

namespace ElneTia.Devices.Platform.Blue.DeviceDetectors
{
    public class OneUpUsaDetector : IDeviceDetector
    {
        public int Priority => ((int)ElneTia.Devices.Client.Interfaces.Enum.DeviceFactoryPriority.BrandProtocol) + 1;

        public bool NeedsMoreInformation(AdvertisingData advertisingData)
        {
            return false;  //does not want or need more data
        }

        public bool CanCreate(AdvertisingData advertisingData)
        {
            // A missing name gives null, and "== true" makes that false, so nameless devices never
            // match.
            return advertisingData.Services.Select(Helper.GetDeviceTypeByServiceId)
                .Any(service => service == "pw"
                                && advertisingData.Name?.ToLowerInvariant().Contains("1upusa") == true);
        }
    }
}
