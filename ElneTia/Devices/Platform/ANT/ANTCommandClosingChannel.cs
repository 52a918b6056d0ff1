/*
 * Base for commands that close a channel; when ANTCommandQueue starts one, it purges queued
 * commands that still expect that channel to be open.
 */
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Interfaces;

namespace ElneTia.Devices.Platform.ANT
{
    public abstract class ANTCommandClosingChannel : ANTCommand {
        public ANTCommandClosingChannel(byte channel, IAntConnector connector, IANTHardwareConnector antHardwareConnector) : 
            base(connector, antHardwareConnector) {
            Channel = channel;
        }

        public byte Channel { get; }
    }
}
