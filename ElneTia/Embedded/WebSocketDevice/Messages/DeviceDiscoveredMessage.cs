/*
 * Message announcing a discovered device, wrapping it in an ElectronDevice view at construction.
 */
using System;
using JetBrains.Annotations;
using Newtonsoft.Json;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Embedded.WebSocketDevice.Types;

namespace ElneTia.Embedded.WebSocketDevice.Messages
{
    public class DeviceDiscoveredMessage : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "Device_Discovered";

        public ElectronDevice Device { get; }

        public DeviceDiscoveredMessage()
        {
        }

        public DeviceDiscoveredMessage([NotNull]IDevice device)
        {
            // Building the wrapper throws if a trainer device breaks the checks in ElectronDevice.
            Device = new ElectronDevice(device);
        }
    }
}
