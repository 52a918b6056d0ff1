/*
 * Base for commands that open a channel; ANTCommandQueue keeps these when a close of the same
 * channel starts, but PrepareToCloseChannel removes them.
 */
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Interfaces;

namespace ElneTia.Devices.Platform.ANT
{
    public abstract class ANTCommandOpeningChannel : ANTCommand {
        public ANTCommandOpeningChannel(byte channel, IAntConnector connector, IANTHardwareConnector antHardwareConnector) : 
            base(connector, antHardwareConnector) {
            Channel = channel;
        }

        public byte Channel { get; }
    }
}
