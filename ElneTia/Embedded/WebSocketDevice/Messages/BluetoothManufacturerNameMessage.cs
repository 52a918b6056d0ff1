/*
 * Message reporting the Bluetooth manufacturer name for the device with the given id.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace ElneTia.Embedded.WebSocketDevice.Messages
{
    public class BluetoothManufacturerNameMessage : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "BluetoothDevice.ManufacturerName";

        public string ManufacturerName { get; }

        public string Id { get; }

        public BluetoothManufacturerNameMessage()
        {
        }

        /// <summary>
        /// The name may be null, in which case the message still carries the id with
        /// ManufacturerName null.
        /// </summary>
        public BluetoothManufacturerNameMessage(
            [NotNull] string id, [CanBeNull] string manufacturerName)
        {
            Id = id;
            ManufacturerName = manufacturerName;
        }
    }
}
