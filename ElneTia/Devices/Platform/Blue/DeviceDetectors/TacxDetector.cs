using System.Linq;
using ElneTia.Devices.Platform.Bluetooth;

namespace ElneTia.Devices.Platform.Blue.DeviceDetectors
{
    public class TacxDetector : IDeviceDetector
    {
        public int Priority => ((int)ElneTia.Devices.Client.Interfaces.Enum.DeviceFactoryPriority.BrandProtocol) + 1;

        public bool NeedsMoreInformation(AdvertisingData advertisingData)
        {
            // requests FTMS to check for patch
            bool hasApplicableName = advertisingData.Name?.ToLowerInvariant().StartsWith("tacx ") ?? false;
            if (hasApplicableName)
            {
                if (advertisingData.Services?.Any(service => service.SequenceEqual(ServiceUuids.Ftms)) ?? false)
                {
                    return false; // definitely the official Tacx service 
                }
            }
            return hasApplicableName;
        }

        public bool CanCreate(AdvertisingData advertisingData)
        {
            // patched, newer Tacx Flux devices can show up with just the generic 'ftms' service. 
            if (advertisingData?.Services != null)
            {
                // The TacxBle service matches regardless of name.
                if (advertisingData.Services.Any(service => service.SequenceEqual(ServiceUuids.TacxBle)))
                {
                    return true;
                }
            }
            // non-ftms version of flux/vortex requires knowing their named prefixes.
            string? lowerCaseName = advertisingData?.Name?.ToLowerInvariant();
            // Each prefix ends in a space, so "tacx neo" on its own only matches through the
            // TacxBle service.
            bool hasPrefixName = _knownPrefixes.Any(prefix => lowerCaseName?.StartsWith(prefix) ?? false);
            if (hasPrefixName)
            {
                return true; 
            }
            return false;
        }

        private static readonly string[] _knownPrefixes = new[]
        {
            "tacx bushido ", // not actually sure this one exists
            "tacx flux ",
            "tacx neo " ,
            "tacx vortex ",
            "tacx flux-2 " // at least one device named like this exists 
        };

        public bool UsesTacxNeoSpecialBehavior(AdvertisingData advertisingData)
        {
            // Throws on a null name, so callers must only pass advertising data that has a name.
            return advertisingData.Name.ToLowerInvariant() == "tacx neo";
        }
    }
}
