/*
 * Holds a device's id, name, network, category, sensor type and update time. All are set once in
 * the constructor and exposed read-only; ToString prints them all.
 */
using System;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Client
{
    public class DeviceInformation : IDeviceInformation
    {
        public DeviceInformation(string id, string name, NetworkType networkType, DeviceCategory deviceCategory, SensorType sensorType, DateTime updated)
        {
            Id = id;
            Name = name;
            Network = networkType;
            DeviceCategory = deviceCategory;
            SensorType = sensorType;
            Updated = updated;
        }

        public string Id { get; }
        public string Name { get; }

        public NetworkType Network { get; }

        public DeviceCategory DeviceCategory { get; }
        public SensorType SensorType { get; }

        /// <summary>
        /// Stored exactly as passed; no time zone conversion happens here.
        /// </summary>
        public DateTime Updated { get; }

        public override string ToString()
        {
            // Includes every property, for use in logs.
            return $"Id: {Id}, Name: {Name}, Network: {Network}, Updated: {Updated}, DeviceCategory: {DeviceCategory}, SensorType: {SensorType}";
        }
    }
}
