/*
 * Wraps one SarisReverseChannelMessage that carries caller-supplied data for the given channel.
 */
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Messages;

namespace ElneTia.Devices.Platform.ANT.Commands
{
    public class SarisReverseChannelCommand : ANTCommandUsingChannel, IChannelAntCommand
    {
        public SarisReverseChannelCommand(byte channel, IAntConnector connector, IANTHardwareConnector antHardwareConnector) : base(channel, connector, antHardwareConnector)
        {
        }

        /// <summary>
        /// There is no length check in this class; whatever array is set when InitializeMessages
        /// runs is handed to the message as it is.
        /// </summary>
        public byte[] EncryptedData { get; set; }
        protected override void InitializeMessages()
        {
            AddMessage(new SarisReverseChannelMessage(Channel, EncryptedData));
        }
    }
}
