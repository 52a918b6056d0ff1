/*
 * Wraps one KickrStandardMode message that carries the requested level for the given channel.
 */
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Messages;

namespace ElneTia.Devices.Platform.ANT.Commands
{
    public class KickrStandardModeCommand : ANTCommandUsingChannel, ITrainerModeCommand
    {
        public KickrStandardModeCommand(byte channel, IAntConnector connector, IANTHardwareConnector antHardwareConnector) : base(channel, connector, antHardwareConnector)
        {
        }

        /// <summary>
        /// Read only when InitializeMessages runs, so it must be set before the messages are built.
        /// </summary>
        public float Level { get; set; }

        protected override void InitializeMessages()
        {
            // The cast drops the fraction, so a level of 3.7 is sent as 3; ToString still shows
            // 3.7.
            AddMessage(new KickrStandardMode(Channel, (byte) Level));
        }
        
        public override string ToString()
        {
            return $"{GetType().Name}(channel:{Channel},level:{Level})";
        }
    }
}
