/*
 * Wraps one KickrErgMode message, carrying the requested target power, for the given channel.
 */
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Messages;

namespace ElneTia.Devices.Platform.ANT.Commands
{
    public class KickrErgModeCommand : ANTCommandUsingChannel, ITrainerModeCommand
    {
        public KickrErgModeCommand(byte channel, IAntConnector connector, IANTHardwareConnector antHardwareConnector) : base(channel, connector, antHardwareConnector)
        {
        }

        /// <summary>
        /// Read only when InitializeMessages runs, so it must be set before then; a later change
        /// does not alter a message already queued.
        /// </summary>
        public ushort TargetPower { get; set; }

        protected override void InitializeMessages()
        {
            AddMessage(new KickrErgMode(Channel, TargetPower));
        }

        /// <summary>
        /// For example, channel 1 and target 250 give "KickrErgModeCommand(channel:1,target:250)".
        /// </summary>
        public override string ToString()
        {
            return $"{GetType().Name}(channel:{Channel},target:{TargetPower})";
        }
    }
}
