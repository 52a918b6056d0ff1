/*
 * Message carrying a device's signal strength as a nullable integer, together with the id of the
 * device it belongs to.
 */
using Newtonsoft.Json;

namespace ElneTia.Embedded.WebSocketDevice.Messages.Devices
{
    public class DeviceSignalStrengthChanged : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "Device_SignalStrengthChanged";

        public int? Strength { get; }
        public string Id { get; }

        public DeviceSignalStrengthChanged()
        {
        }

        public DeviceSignalStrengthChanged(int? strength, string id)
        {
            Strength = strength;
            Id = id;
        }
    }
}
