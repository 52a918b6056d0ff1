/*
 * Message carrying a device's battery level as a nullable double, serialized as null when no level
 * is given.
 */
using Newtonsoft.Json;

namespace ElneTia.Embedded.WebSocketDevice.Messages.Devices
{
    public class DeviceBatteryLevelChanged : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "Device_BatteryLevelChanged";

        public double? Level { get; }
        public string Id { get; }

        public DeviceBatteryLevelChanged()
        {
        }

        public DeviceBatteryLevelChanged(double? level, string id)
        {
            Level = level;
            Id = id;
        }
    }
}
