using System.Collections.Generic;
using System.Linq;

namespace ElneTia.Devices.Platform.Blue
{
    public class DeviceFactoryPicker
    {
        /// <summary>
        /// Returns null when no detector matches, or when another detector still wants more packets
        /// and the packet threshold has not been reached; the caller should retry with later
        /// advertising data.
        /// </summary>
        public static TDeviceFactory SelectDeviceFactory<TDeviceFactory>(
            IEnumerable<TDeviceFactory> deviceDetectors, 
            AdvertisingData advertisingData) 
            where TDeviceFactory : class, IDeviceDetector
        {
            // On devices that don't detect multiple types, 
            // canCreate(..) can detect multiple types, 
            // and so the highest priority one should be chosen. 
            // Time complexity:
            // make sure the checks aren't expensive, they could be called many times.
            TDeviceFactory creatableFactory = deviceDetectors
                .OrderByDescending(factory => factory.Priority)
                .FirstOrDefault(factory => factory.CanCreate(advertisingData));

            if (creatableFactory == null)
            {
                // can't create at all, definitely no reason to wait
                return null;
            }

            // Once the threshold is reached, pending requests for more packets are ignored, so a
            // device is never held back indefinitely.
            if (advertisingData.ReachedPacketThreshold)
            {
                // beyond max number of packets seen, take what we can get. 
                return creatableFactory;
            }

            // Some devices adverstise (5 bytes max) with basic info like name and power capability like Concept2
            // other devices advertise (up to 31 bytes shared between name and power fields) with more info (full name and/or full services), but no power
            // due to combined name/power, can be hard to tell information is incomplete, which makes choosing both difficult and prone to error. 
            // If a factory needs to see more packets, the chosen factory should wait to see updated advertising data, 
            if (deviceDetectors
                .Where(factory => factory.NeedsMoreInformation(advertisingData))
                .Any(f => f != creatableFactory)) 
                // if more than one factory can process the advertising data, choose by priority. 
                // but if only one factory wants more packets, it must want more packets for this device. 
            {
                return null;
            }

            // this device needs no more packets.
            return creatableFactory;
        }
    }
}
