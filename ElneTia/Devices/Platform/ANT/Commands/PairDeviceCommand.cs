/*
 * Builds the messages that open a slave receive channel on network 0, aimed at the device named by
 * ChannelId. The order is assign, set the channel ID, set the message period, tune to the ANT+
 * frequency, then open.
 */
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Messages;

namespace ElneTia.Devices.Platform.ANT.Commands
{
    public class PairDeviceCommand : ANTCommandOpeningChannel
    {
        public PairDeviceCommand(byte channel, IAntConnector connector, IANTHardwareConnector antHardwareConnector) : base(channel, connector, antHardwareConnector)
        {
        }

        /// <summary>
        /// Read when InitializeMessages runs and by ToString, so it must be set before either of
        /// them is used.
        /// </summary>
        public AntChannelId ChannelId { get; set; }
        public ushort Period { get; set; }

        protected override void InitializeMessages()
        {
            AddMessage(new AssignChannel(Channel, AntReferenceLibrary.ChannelType.BASE_Slave_Receive_0x00, 0));
            AddMessage(new SetChannelId(Channel, ChannelId.DeviceNumber, false, ChannelId.DeviceTypeId, ChannelId.TransmissionTypeId));
            AddMessage(new AssignMessagePeriod(Channel, Period));
            AddMessage(new SetChannelFrequency(Channel, AntReferenceLibrary.RfFrequency.ANTPLUS_RF_FREQ));
            AddMessage(new OpenChannel(Channel));
        }

        /// <summary>
        /// Shows the channel ID through ToStringId together with the channel number, for example
        /// "PairDeviceCommand(channelId:…,channel:3)".
        /// </summary>
        public override string ToString()
        {
            return $"{GetType().Name}(channelId:{ChannelId.ToStringId()},channel:{Channel})";
        }
    }
}
