/*
 * Message reporting the software version string of a device, which may be null, together with the
 * device id.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace ElneTia.Embedded.WebSocketDevice.Messages.Devices
{
    public class SoftwareVersionUpdated : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "Device_SoftwareVersionUpdated";

        [CanBeNull]
        public string SoftwareVersion { get; }

        public string Id { get; }

        public SoftwareVersionUpdated()
        {
        }

        public SoftwareVersionUpdated(
            [CanBeNull] string softwareVersion,
            string id)
        {
            SoftwareVersion = softwareVersion;
            Id = id;
        }
    }
}
