/*
 * Message naming a recorded item and its network type; both properties are settable so Json.NET
 * can fill them.
 */
using Newtonsoft.Json;
using ElneTia.Devices.Studio;

namespace ElneTia.Embedded.WebSocketDevice.Messages
{
    public class DeviceRecordingMessage : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "Device_Recording";

        // Non-const fields required for proper serialization
        public NetworkType NetworkType { get; set; }
        public string Item { get; set; }
    }
}
