/*
 * Message carrying a new heart rate reading for a device id as a nullable integer, sent as null
 * when absent.
 */
using Newtonsoft.Json;

namespace ElneTia.Embedded.WebSocketDevice.Messages.Devices
{
    public class HeartRateUpdated : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "HeartRateUpdated";

        public int? HeartRateValue { get; }
        public string Id { get; }

        public HeartRateUpdated()
        {
        }

        public HeartRateUpdated(int? heartRateValue, string id)
        {
            HeartRateValue = heartRateValue;
            Id = id;
        }
    }
}
