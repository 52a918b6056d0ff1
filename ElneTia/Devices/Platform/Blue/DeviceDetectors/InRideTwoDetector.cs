/*
 * Detector, one above BrandProtocol, requiring both a ServiceUuids.KineticInRide service and the
 * exact name "inride", ignoring case.
 */
using System.Linq;
using ElneTia.Devices.Platform.Bluetooth;

namespace ElneTia.Devices.Platform.Blue.DeviceDetectors
{
    public class InRideTwoDetector : IDeviceDetector
    {
        public int Priority => ((int)ElneTia.Devices.Client.Interfaces.Enum.DeviceFactoryPriority.BrandProtocol) + 1;

        public bool NeedsMoreInformation(AdvertisingData advertisingData)
        {
            return false;  //does not want or need more data
        }

        public bool CanCreate(AdvertisingData advertisingData)
        {
            // Null Services or a null name gives false. The name must equal "inride" exactly, so
            // longer names fail.
            return (advertisingData.Services?.Any(service => service.SequenceEqual(ServiceUuids.KineticInRide)) ?? false) 
                && (advertisingData.Name?.ToLowerInvariant() == "inride");
        }
    }
}
