/*
 * Message telling the client whether ANT and Bluetooth are each available, with no device id since
 * it is not tied to one device.
 */
using Newtonsoft.Json;

namespace ElneTia.Embedded.WebSocketDevice.Messages
{
    public class NetworkAvailability : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "Device_NetworkAvailability";

        public bool AntAvailable { get; }
        public bool BluetoothAvailable { get; }

        public NetworkAvailability()
        {
        }

        public NetworkAvailability(bool antAvailable, bool bluetoothAvailable)
        {
            AntAvailable = antAvailable;
            BluetoothAvailable = bluetoothAvailable;
        }
    }
}
