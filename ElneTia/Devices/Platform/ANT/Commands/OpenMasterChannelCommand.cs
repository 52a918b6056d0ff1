/*
 * Builds the messages that open a master transmit channel on network 0 in this order: assign, set
 * the channel ID from ChannelId, set the message period, tune to the ANT+ frequency, then open.
 */
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Messages;

namespace ElneTia.Devices.Platform.ANT.Commands
{
    public class OpenMasterChannelCommand : ANTCommandOpeningChannel
    {
        public OpenMasterChannelCommand(byte channel, IAntConnector connector, IANTHardwareConnector antHardwareConnector) : base(channel, connector, antHardwareConnector)
        {
        }

        /// <summary>
        /// ChannelId and Period are read field by field when InitializeMessages runs, so both must
        /// be set before then.
        /// </summary>
        public AntChannelId ChannelId { get; set; }
        public ushort Period { get; set; }

        protected override void InitializeMessages()
        {
            // Assignment comes first, because the ID, period and frequency messages that follow
            // all refer to this channel.
            AddMessage(new AssignChannel(Channel, AntReferenceLibrary.ChannelType.BASE_Master_Transmit_0x10, 0));
            AddMessage(new SetChannelId(Channel, ChannelId.DeviceNumber, false, ChannelId.DeviceTypeId, ChannelId.TransmissionTypeId));
            AddMessage(new AssignMessagePeriod(Channel, Period));
            AddMessage(new SetChannelFrequency(Channel, AntReferenceLibrary.RfFrequency.ANTPLUS_RF_FREQ));
            AddMessage(new OpenChannel(Channel));
        }
    }
}
