/*
 * Message carrying a new speed reading for a device id as a nullable double.
 */
using Newtonsoft.Json;

namespace ElneTia.Embedded.WebSocketDevice.Messages.Devices
{
    public class SpeedUpdated : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "SpeedUpdated";

        public double? SpeedValue { get; }
        public string Id { get; }

        public SpeedUpdated()
        {
        }

        public SpeedUpdated(double? speedValue, string id)
        {
            SpeedValue = speedValue;
            Id = id;
        }
    }
}
