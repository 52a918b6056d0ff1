/*
 * Abstract detector that accepts devices with an advertised service mapped to "pw", except for a
 * few listed names. It ranks one above Generic and never asks for more packets.
 */
using System.Linq;
using ElneTia.Devices.Platform.Bluetooth;

namespace ElneTia.Devices.Platform.Blue.DeviceDetectors
{
    public abstract class CyclingPowerDetector : IDeviceDetector
    {
        public int Priority => ((int) ElneTia.Devices.Client.Interfaces.Enum.DeviceFactoryPriority.Generic) + 1;

        public bool NeedsMoreInformation(AdvertisingData advertisingData)
        {
            //required to name
            return false;
        }

        public bool CanCreate(AdvertisingData advertisingData)
        {
            // All is true on an empty list, so a device that advertises no services is rejected
            // here.
            if (advertisingData.Services.Select(Helper.GetDeviceTypeByServiceId).All(x => x != "pw"))
            {
                return false; //cycling power is not supported
            }
            if (advertisingData.Name != null)
            {
                // Names are lower-cased invariantly, so the checks below ignore case. A name with
                // the listed prefix that ends in "r" is rejected, but the same prefix ending in
                // any other letter passes.
                var lowerCaseName = advertisingData.Name.ToLowerInvariant();
                if (lowerCaseName == "powertap p1.r" || lowerCaseName == "powertap.r") // matches otherwise.
                {
                    return false; 
                }
                if (lowerCaseName.StartsWith("assioma") && lowerCaseName.EndsWith("r")) // r = right only
                {
                    return false; //right-only PM
                }
                if (lowerCaseName.StartsWith("4ir")) // right-leg-only power meter
                {
                    return false; 
                }
            }
            return true;
        }
    }
}
