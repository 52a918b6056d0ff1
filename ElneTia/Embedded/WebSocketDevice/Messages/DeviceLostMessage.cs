/*
 * Message announcing that a device was lost, carrying the same ElectronDevice wrapper as the
 * discovery message.
 */
using System;
using JetBrains.Annotations;
using Newtonsoft.Json;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Embedded.WebSocketDevice.Types;

namespace ElneTia.Embedded.WebSocketDevice.Messages
{
    public class DeviceLostMessage : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "Device_Lost";

        public ElectronDevice Device { get; }

        public DeviceLostMessage()
        {
        }

        public DeviceLostMessage([NotNull]IDevice device)
        {
            // The wrapper keeps a reference to the device, so some of its values are read only
            // when the message is serialized.
            Device = new ElectronDevice(device);
        }
    }
}
