/*
 * Base for commands that use an open channel; ANTCommandQueue drops queued ones for a channel
 * whose close starts before any reopen.
 */
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Interfaces;

namespace ElneTia.Devices.Platform.ANT
{
    public abstract class ANTCommandUsingChannel : ANTCommand {
        public ANTCommandUsingChannel(byte channel, IAntConnector connector, IANTHardwareConnector antHardwareConnector) : 
            base(connector, antHardwareConnector) {
            Channel = channel;
        }

        public byte Channel { get; }
    }
}
