/*
 * Message reporting a device's state; the constructor reads the state from the device at that
 * moment, so later changes need a new message.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using ElneTia.Devices.Client.Interfaces;

namespace ElneTia.Embedded.WebSocketDevice.Messages.Devices
{
    public class DeviceStateChanged : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "Device_StateChanged";

        public DeviceState State { get; }
        public string Id { get; }

        public DeviceStateChanged()
        {
        }

        public DeviceStateChanged(IDevice device, string id)
        {
            State = device.State;
            Id = id;
        }
    }
}
