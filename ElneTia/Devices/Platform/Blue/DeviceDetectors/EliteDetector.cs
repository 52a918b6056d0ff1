/*
 * Detector that accepts any device advertising a service byte-equal to ServiceUuids.Elite. It
 * ranks one above BrandProtocol and never waits for more packets.
 */
using System.Linq;
using ElneTia.Devices.Platform.Bluetooth;

namespace ElneTia.Devices.Platform.Blue.DeviceDetectors
{
    public class EliteDetector : IDeviceDetector
    {
        public int Priority => ((int)ElneTia.Devices.Client.Interfaces.Enum.DeviceFactoryPriority.BrandProtocol) + 1;

        public bool NeedsMoreInformation(AdvertisingData advertisingData)
        {
            //required to name
            return false;
        }

        public bool CanCreate(AdvertisingData advertisingData)
        {
            // A null Services list yields false instead of throwing.
            return advertisingData.Services?.Any(service => service.SequenceEqual(ServiceUuids.Elite)) ?? false;
        }
    }
}
