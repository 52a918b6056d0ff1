/*
 * Message carrying a new power reading for a device id, as a nullable integer that is sent as null
 * when absent.
 */
using Newtonsoft.Json;

namespace ElneTia.Embedded.WebSocketDevice.Messages.Devices
{
    public class DevicePowerChanged : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "DevicePowerChanged";

        public int? PowerValue { get; }
        public string Id { get; }

        public DevicePowerChanged()
        {
        }

        public DevicePowerChanged(int? powerValue, string id)
        {
            PowerValue = powerValue;
            Id = id;
        }
    }
}
