/*
 * Message carrying a new cadence reading for a device id; a null reading is passed through as
 * null.
 */
using Newtonsoft.Json;

namespace ElneTia.Embedded.WebSocketDevice.Messages.Devices
{
    public class CadenceUpdated : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "CadenceUpdated";

        public int? CadenceValue { get; }
        public string Id { get; }

        public CadenceUpdated()
        {
        }

        public CadenceUpdated(int? cadenceValue, string id)
        {
            CadenceValue = cadenceValue;
            Id = id;
        }
    }
}
