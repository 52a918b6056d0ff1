/*
 * Message reporting the hardware version string of a device, which may be null, together with the
 * device id.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace ElneTia.Embedded.WebSocketDevice.Messages.Devices
{
    public class HardwareVersionUpdated : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "Device_HardwareVersionUpdated";

        [CanBeNull]
        public string HardwareVersion { get; }

        public string Id { get; }

        public HardwareVersionUpdated()
        {
        }

        public HardwareVersionUpdated(
            [CanBeNull] string hardwareVersion, string id)
        {
            HardwareVersion = hardwareVersion;
            Id = id;
        }
    }
}
