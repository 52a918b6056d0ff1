/*
 * Builds the messages that open a channel in wildcard background scan mode on network 0 at the
 * ANT+ frequency. The network key is set before the channel is assigned, and the channel is
 * configured before it is opened.
 */
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Messages;

namespace ElneTia.Devices.Platform.ANT.Commands
{
    public class BackgroundScanCommand : ANTCommandOpeningChannel
    {
        public BackgroundScanCommand(byte channel, IAntConnector connector, IANTHardwareConnector antHardwareConnector) : base(channel, connector, antHardwareConnector)
        {
        }

        protected override void InitializeMessages()
        {
            AddMessage(new SetNetworkKey(0));
            AddMessage(new AssignChannelExt(Channel, AntReferenceLibrary.ChannelType.ADV_TxRx_Only_or_RxAlwaysWildCard_0x40, 0));

            // Device number, type and transmission type are all zero, so no particular transmitter
            // is named in the channel ID.
            AddMessage(new SetChannelId(Channel, 0, false, 0, 0));
            AddMessage(new SetChannelFrequency(Channel, AntReferenceLibrary.RfFrequency.ANTPLUS_RF_FREQ));
            AddMessage(new EnableRxExtMessages(Channel, true));
            AddMessage(new SetLowPrioritySearchTimeout(Channel, 255));
            AddMessage(new SetChannelSearchTimeout(Channel, 0));
            // The channel is opened last, after every setting above has been queued.
            AddMessage(new OpenChannel(Channel));
        }
    }
}
