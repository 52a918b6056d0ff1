/*
 * Detector at KnownProtocol priority, with no +1 offset, that accepts any device advertising a
 * service byte-equal to ServiceUuids.Ftms.
 */
using System.Linq;
using ElneTia.Devices.Platform.Bluetooth;

namespace ElneTia.Devices.Platform.Blue.DeviceDetectors
{
    public class FtmsDetector : IDeviceDetector
    {
        public int Priority => (int)ElneTia.Devices.Client.Interfaces.Enum.DeviceFactoryPriority.KnownProtocol;

        public bool NeedsMoreInformation(AdvertisingData advertisingData)
        {
            //required name & services
            return false;
        }

        public bool CanCreate(AdvertisingData advertisingData)
        {
            // A null advertisingData or a null Services list gives false rather than an exception.
            return advertisingData?.Services?.Any(service => service.SequenceEqual(ServiceUuids.Ftms)) ?? false;
        }
    }
}
