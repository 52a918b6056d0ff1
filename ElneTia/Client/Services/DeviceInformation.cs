/*
 * Wraps a domain device as read-only device information, copying its id, display name, network
 * type, last-connection time and sensor type once at construction so later changes to the device
 * are not seen.
 */
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Client.Services
{
    internal class DeviceInformation : IDeviceInformation
    {
        public DeviceInformation(Domain.Device device)
        {
            Id = device.DeviceId;
            // The custom name wins whenever it is non-null; an empty custom name still wins, and
            // the reported name is used only when the custom name is null.
            Name = device.CustomName ?? device.ReportedName;
            Network = device.NetworkType;
            Updated = device.LastConnected;
            SensorType = device.SensorType;
        }

        public string Id { get; }
        public string Name { get; }
        public NetworkType Network { get; }
        public System.DateTime Updated { get; }
        public DeviceCategory DeviceCategory { get; }
        public SensorType SensorType { get; }

        /// <summary>
        /// Builds an instance that holds only the id, leaving every other property at its default
        /// value.
        /// </summary>
        public static DeviceInformation ForNonProductionCode(string id)
        {
           DeviceInformation deviceInformation = new DeviceInformation(id);
           return deviceInformation;
        }

        private DeviceInformation(string id)
        {
            Id = id;
        }
    }
}
