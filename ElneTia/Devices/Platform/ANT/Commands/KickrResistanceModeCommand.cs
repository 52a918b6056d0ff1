/*
 * Wraps one KickrResistanceMode message that carries the requested total resistance for the given
 * channel.
 */
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Messages;

namespace ElneTia.Devices.Platform.ANT.Commands
{
    public class KickrResistanceModeCommand : ANTCommandUsingChannel, ITrainerModeCommand
    {
        public KickrResistanceModeCommand(byte channel, IAntConnector connector, IANTHardwareConnector antHardwareConnector) : base(channel, connector, antHardwareConnector)
        {
        }

        /// <summary>
        /// Read when the messages are built, so it must be set before InitializeMessages runs.
        /// </summary>
        public float TotalResistance { get; set; }

        protected override void InitializeMessages()
        {
            // Unlike the Fec resistance command, the float is passed on unchanged here, so a value
            // such as 37.9 keeps its fraction.
            AddMessage(new KickrResistanceMode(Channel, TotalResistance));
        }
        
        public override string ToString()
        {
            return $"{GetType().Name}(channel:{Channel},resistance:{TotalResistance})";
        }
    }
}
