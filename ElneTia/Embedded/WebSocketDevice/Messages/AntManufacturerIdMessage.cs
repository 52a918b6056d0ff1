/*
 * Message reporting the ANT manufacturer id for the device whose id string it carries.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace ElneTia.Embedded.WebSocketDevice.Messages
{
    public class AntManufacturerIdMessage : DeviceMessage
    {
        /// <summary>
        /// Marked JsonProperty so the constant is written into each serialized message as its type
        /// tag.
        /// </summary>
        [JsonProperty]
        public const string Type = "AntDevice.AntManufacturerId";

        public int ManufacturerId { get; }

        public string Id { get; }

        public AntManufacturerIdMessage()
        {
        }

        public AntManufacturerIdMessage(
            [NotNull] string id, int manufacturerId)
        {
            Id = id;
            ManufacturerId = manufacturerId;
        }
    }
}
