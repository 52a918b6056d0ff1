/*
 * Message reporting the ANT model id for the device with the given id; the constructor takes the
 * id first, then the model id.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace ElneTia.Embedded.WebSocketDevice.Messages.Devices
{
    public class AntModelIdMessage : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "AntDevice.AntModelId";

        public int ModelId { get; }

        public string Id { get; }

        public AntModelIdMessage()
        {
        }

        public AntModelIdMessage(
            [NotNull] string id, int modelId)
        {
            Id = id;
            ModelId = modelId;
        }
    }
}
