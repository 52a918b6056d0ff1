/*
 * Wraps a single ManualCalibrate message for the given channel in a command, so it is sent through
 * the same command path as the other channel commands.
 */
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Messages;

namespace ElneTia.Devices.Platform.ANT.Commands
{
    public class ManualCalibrateCommand : ANTCommandUsingChannel, IChannelAntCommand
    {
        public ManualCalibrateCommand(byte channel, IAntConnector connector, IANTHardwareConnector antHardwareConnector) : base(channel, connector, antHardwareConnector)
        {
        }

        protected override void InitializeMessages()
        {
            AddMessage(new ManualCalibrate(Channel));
        }
    }
}
