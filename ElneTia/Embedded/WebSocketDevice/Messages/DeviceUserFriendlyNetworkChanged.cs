/*
 * Message reporting a change in a device's network type, sending both the user-friendly value and
 * the actual network type for the device with this id.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using ElneTia.Devices.Client.Interfaces.Enum;

namespace ElneTia.Embedded.WebSocketDevice.Messages
{
    public class DeviceUserFriendlyNetworkChanged : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "Device_UserFriendlyNetworkChanged";

        /// <summary>
        /// The two network values use different enums and are set independently from the
        /// constructor arguments.
        /// </summary>
        public UserFriendlyNetworkType NetworkTypeValue { get; }
        public NetworkType ActualNetworkTypeValue { get; }
        public string Id { get; }

        public DeviceUserFriendlyNetworkChanged()
        {
        }

        public DeviceUserFriendlyNetworkChanged(
            UserFriendlyNetworkType networkTypeValue,
            NetworkType actualNetworkType,
            [NotNull] string id)
        {
            NetworkTypeValue = networkTypeValue;
            ActualNetworkTypeValue = actualNetworkType;
            Id = id;
        }
    }
}
