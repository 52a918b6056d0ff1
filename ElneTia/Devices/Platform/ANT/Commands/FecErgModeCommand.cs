/*
 * Wraps one FecErgMode message, carrying the requested target power, for the given channel.
 */
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Messages;

namespace ElneTia.Devices.Platform.ANT.Commands
{
    public class FecErgModeCommand : ANTCommandUsingChannel, ITrainerModeCommand
    {
        public FecErgModeCommand(byte channel, IAntConnector connector, IANTHardwareConnector antHardwareConnector) : base(channel, connector, antHardwareConnector)
        {
        }

        /// <summary>
        /// Read only when InitializeMessages runs, so it must be set before then; a later change
        /// does not alter a message already queued.
        /// </summary>
        public ushort TargetPower { get; set; }

        protected override void InitializeMessages()
        {
            AddMessage(new FecErgMode(Channel, TargetPower));
        }

        /// <summary>
        /// For example, channel 2 and target 200 give "FecErgModeCommand(channel:2,target:200)".
        /// </summary>
        public override string ToString()
        {
            return $"{GetType().Name}(channel:{Channel},target:{TargetPower})";
        }
    }
}
