/*
 * Detector, one above BrandProtocol, that accepts a device by name prefix "smart control" or,
 * failing that, by a ServiceUuids.KineticSmartControl service.
 */
using System.Linq;
using ElneTia.Devices.Platform.Bluetooth;

namespace ElneTia.Devices.Platform.Blue.DeviceDetectors
{
    public class KineticSmartControlDetector : IDeviceDetector
    {
        public int Priority => ((int) ElneTia.Devices.Client.Interfaces.Enum.DeviceFactoryPriority.BrandProtocol) + 1;

        public bool NeedsMoreInformation(AdvertisingData advertisingData)
        {
            return false; // unlike most, can determine from name alone
        }

        public bool CanCreate(AdvertisingData advertisingData)
        {
            // Any name beginning with "smart control", ignoring case, is accepted without looking
            // at services. Otherwise the service check decides, with null Services giving false.
            if (advertisingData.Name != null && advertisingData.Name.ToLowerInvariant().StartsWith("smart control"))
            {
                return true; 
            }
            return advertisingData.Services?.Any(service => service.SequenceEqual(ServiceUuids.KineticSmartControl)) ?? false;
        }
    }
}
