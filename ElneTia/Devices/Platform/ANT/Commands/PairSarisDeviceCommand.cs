/*
 * Opens a slave receive channel in the same order as PairDeviceCommand, but on network 1 and at
 * the PBP frequency instead of the ANT+ frequency.
 */
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Messages;

namespace ElneTia.Devices.Platform.ANT.Commands
{
    public class PairSarisDeviceCommand : ANTCommandOpeningChannel
    {
        public PairSarisDeviceCommand(byte channel, IAntConnector connector, IANTHardwareConnector antHardwareConnector) : base(channel, connector, antHardwareConnector)
        {
        }

        /// <summary>
        /// Read when InitializeMessages runs, so both ChannelId and Period must be set before then.
        /// </summary>
        public AntChannelId ChannelId { get; set; }
        public ushort Period { get; set; }

        protected override void InitializeMessages()
        {
            // Network 1 here matches the network whose key SarisBackgroundScanCommand sets.
            AddMessage(new AssignChannel(Channel, AntReferenceLibrary.ChannelType.BASE_Slave_Receive_0x00, 1));
            AddMessage(new SetChannelId(Channel, ChannelId.DeviceNumber, false, ChannelId.DeviceTypeId, ChannelId.TransmissionTypeId));
            AddMessage(new AssignMessagePeriod(Channel, Period));
            AddMessage(new SetChannelFrequency(Channel, AntReferenceLibrary.RfFrequency.PBP_RF_FREQ));
            AddMessage(new OpenChannel(Channel));
        }
    }
}
