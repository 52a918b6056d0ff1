/*
 * Wraps a single FecCalibrate message for the given channel in a command, so the request goes
 * through the same command path as the channel setup commands.
 */
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Messages;

namespace ElneTia.Devices.Platform.ANT.Commands
{
    public class FecCalibrateCommand : ANTCommandUsingChannel, IChannelAntCommand
    {
        public FecCalibrateCommand(byte channel, IAntConnector connector, IANTHardwareConnector antHardwareConnector) : base(channel, connector, antHardwareConnector)
        {
        }

        protected override void InitializeMessages()
        {
            AddMessage(new FecCalibrate(Channel));
        }
    }
}
