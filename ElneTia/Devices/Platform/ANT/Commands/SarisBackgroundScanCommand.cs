/*
 * Builds the same wildcard background scan as BackgroundScanCommand, but it sets the Saris network
 * key on network 1 and tunes to the PBP frequency rather than the ANT+ frequency.
 */
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Messages;

namespace ElneTia.Devices.Platform.ANT.Commands
{
    public class SarisBackgroundScanCommand : ANTCommandOpeningChannel
    {
        public SarisBackgroundScanCommand(byte channel, IAntConnector connector, IANTHardwareConnector antHardwareConnector) : base(channel, connector, antHardwareConnector)
        {
        }

        protected override void InitializeMessages()
        {
            // The key is set on network 1 before the channel is assigned to that network on the
            // next line.
            AddMessage(new SetSarisNetworkKey(1));
            AddMessage(new AssignChannelExt(Channel, AntReferenceLibrary.ChannelType.ADV_TxRx_Only_or_RxAlwaysWildCard_0x40, 1));

            // All-zero ID fields, so no particular transmitter is named.
            AddMessage(new SetChannelId(Channel, 0, false, 0, 0));
            AddMessage(new SetChannelFrequency(Channel, AntReferenceLibrary.RfFrequency.PBP_RF_FREQ));
            AddMessage(new EnableRxExtMessages(Channel, true));
            AddMessage(new SetLowPrioritySearchTimeout(Channel, 255));
            AddMessage(new SetChannelSearchTimeout(Channel, 0));
            // Opened last, after every setting has been queued.
            AddMessage(new OpenChannel(Channel));
        }
    }
}
