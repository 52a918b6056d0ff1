using System.Linq;
using ElneTia.Devices.Platform.Bluetooth;

namespace ElneTia.Devices.Platform.Blue.DeviceDetectors
{
    public class PowerBeamProDetector : IDeviceDetector
    {
        public int Priority => (int) ElneTia.Devices.Client.Interfaces.Enum.DeviceFactoryPriority.BrandNotKnown;

        public bool NeedsMoreInformation(AdvertisingData advertisingData)
        {
            //can only rely on the advertised name. 
            return false;
        }

        public bool CanCreate(AdvertisingData advertisingData)
        {            
            // A null name becomes empty, so it falls through to the service check.
            string lowerCaseName = advertisingData.Name?.ToLowerInvariant() ?? "";
            if (lowerCaseName == "powerbeam")
            {
                return true;
            }
            // The trailing space means the plain name "hammer", or "magnus", only matches through
            // the PowerBeam service.
            if (lowerCaseName.StartsWith("hammer "))
            {
                return true;  // truncated to 'hammer' if people name their inside trainer 'hammer', will get this type of device.
            }
            if (lowerCaseName.StartsWith("magnus "))
            {
                return true;
            }
            return advertisingData.Services?.Any(service => service.SequenceEqual(ServiceUuids.PowerBeam)) ?? false;
        }
    }
}
