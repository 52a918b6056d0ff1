/*
 * Queues a close and then an unassign for one channel, which is the reverse of the
 * assign-then-open order that the channel-opening commands use.
 */
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Messages;

namespace ElneTia.Devices.Platform.ANT.Commands
{
    public class CloseChannelCommand : ANTCommandClosingChannel, IChannelAntCommand
    {
        public CloseChannelCommand(byte channel, IAntConnector connector, IANTHardwareConnector antHardwareConnector) : base(channel, connector, antHardwareConnector)
        {
        }

        protected override void InitializeMessages()
        {
            AddMessage(new CloseChannel(Channel));
            AddMessage(new UnassignChannel(Channel));
        }
    }
}
