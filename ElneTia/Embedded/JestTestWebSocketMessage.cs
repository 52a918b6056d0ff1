/*
 * Shapes of the JSON messages exchanged with the test harness over the WebSocket, read and written
 * with Newtonsoft.Json using the property names as keys. Every message is an envelope of type,
 * network and payload. The untyped envelope is read first to learn the type, and the generic one
 * then binds the payload to the matching command class. Commands carry a messageId that is echoed
 * in the rpc-response, and fake-device commands name their device through advertisingData.id.
 */
using Newtonsoft.Json;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Embedded
{
    public class CalibrateDeviceCommandPayload
    {
        public string deviceId { get; set; }
        public int messageId { get; set; }
    }

    public class DisconnectFakeDeviceConfig
    {
        public string network { get; set; }
        public MinimalAdvertisingData advertisingData { get; set; }
    }

    public class DisconnectFakeDeviceCommandPayload
    {
        public int messageId { get; set; }
        public DisconnectFakeDeviceConfig device { get; set; }
    }

    public class WriteToCharacteristicNotificationPayload
    {
        public string deviceId { get; set; }
        public string serviceUUID { get; set; }
        public string uuid { get; set; }

        /// <summary>
        /// Serialized and parsed through ByteArrayConverter rather than Newtonsoft's default byte[]
        /// handling.
        /// </summary>
        [JsonConverter(typeof(ByteArrayConverter))]
        public byte[] value { get; set; }
    }

    public class SetTargetTiltCommandPayload
    {
        public int messageId { get; set; }
        public string deviceId { get; set; }
        public string network { get; set; }
        public double tilt { get; set; }
    }

    public class SetTrainerModeCommandPayload
    {
        public int messageId { get; set; }
        public string deviceId { get; set; }
        public string network { get; set; }
        /// <summary>
        /// One of erg, resistance or standard; any other value is rejected when the command is
        /// handled.
        /// </summary>
        public string mode { get; set; }
        public int watts { get; set; }
        public StandardLevel standardLevel { get; set; }
        public float scale { get; set; }
    }

    public class SetWheelCircumferenceCommandPayload
    {
        public string deviceId { get; set; }
        public int messageId { get; set; }
        public int wheelCircumference { get; set; }
    }

    public class PairFakeDeviceCommandPayload
    {
        public int messageId { get; set; }
        public PairFakeDeviceConfig device { get; set; }
    }

    public class PairFakeDeviceConfig
    {
        public string network { get; set; }
        public MinimalAdvertisingData advertisingData { get; set; }
    }

    public class WriteToCharacteristicCommandPayload
    {
        public int messageId { get; set; }
        public string deviceId { get; set; }
        [JsonConverter(typeof(ByteArrayConverter))]
        public byte[] value { get; set; }
        public string serviceUUID { get; set; }
        public string uuid { get; set; }
    }

    public class JestTestWebSocketMessage
    {
        /// <summary>
        /// Both envelope classes map type to this key, so the same JSON text can be read as either.
        /// </summary>
        public const string JestMessageTypePropertyName = "jestMessageType";

        //Cannot use the prop name 'type' because it breaks Unity
        [JsonProperty(JestMessageTypePropertyName)]
        public string type { get; set; }
        public string network { get; set; }
        public object payload { get; set; }
    }

    /// <summary>
    /// Same envelope shape, but the payload binds to T instead of staying an untyped object.
    /// </summary>
    public class JestTestWebSocketMessage<T>
    {
        public const string JestMessageTypePropertyName = "jestMessageType";

        //Cannot use the prop name 'type' because it breaks Unity
        [JsonProperty(JestMessageTypePropertyName)]
        public string type { get; set; }
        public string network { get; set; }
        public T payload { get; set; }
    }

    public class MinimalAdvertisingData
    {
        /// <summary>
        /// Key under which the fake device is looked up in the connector's registry.
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// Declared as sbyte, so a JSON value outside -128 to 127 cannot be bound.
        /// </summary>
        public sbyte rssi { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Each entry must be 32 hex digits once dashes are removed; entries whose first two bytes
        /// are zero become 16-bit UUIDs.
        /// </summary>
        public string[] services { get; set; }
    }
}
