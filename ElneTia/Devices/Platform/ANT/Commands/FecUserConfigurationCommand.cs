/*
 * Wraps one FecUserConfiguration message carrying the rider weight for the given channel.
 */
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Messages;

namespace ElneTia.Devices.Platform.ANT.Commands
{
    public class FecUserConfigurationCommand : ANTCommandUsingChannel, IChannelAntCommand
    {
        public FecUserConfigurationCommand(byte channel, IAntConnector connector, IANTHardwareConnector antHardwareConnector) : base(channel, connector, antHardwareConnector)
        {
        }

        /// <summary>
        /// Passed to the message as a double without conversion, and read only when
        /// InitializeMessages runs.
        /// </summary>
        public double Weight { get; set; }

        protected override void InitializeMessages()
        {
            AddMessage(new FecUserConfiguration(Channel, Weight));
        }
    }
}
