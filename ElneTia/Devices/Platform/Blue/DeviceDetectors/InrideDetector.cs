/*
 * Detector, one above BrandProtocol, that accepts devices with a "pw" service whose name is
 * exactly "inride by wahoo", ignoring case.
 */
using System.Linq;
using ElneTia.Devices.Platform.Bluetooth;

namespace ElneTia.Devices.Platform.Blue.DeviceDetectors
{
    public class InrideDetector : IDeviceDetector
    {
        public int Priority => ((int)ElneTia.Devices.Client.Interfaces.Enum.DeviceFactoryPriority.BrandProtocol) + 1;

        public bool NeedsMoreInformation(AdvertisingData advertisingData)
        {
            return false;  //does not want or need more data
        }

        public bool CanCreate(AdvertisingData advertisingData)
        {
            // A null name compares unequal, so nameless devices are rejected even when a "pw"
            // service is present.
            return advertisingData.Services.Select(Helper.GetDeviceTypeByServiceId)
                .Any(x => x == "pw" && advertisingData.Name?.ToLowerInvariant() == "inride by wahoo");
        }
    }
}
