/*
 * Wraps one FecResistanceMode message that carries the requested total resistance for the given
 * channel.
 */
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Messages;

namespace ElneTia.Devices.Platform.ANT.Commands
{
    public class FecResistanceModeCommand : ANTCommandUsingChannel, ITrainerModeCommand
    {
        public FecResistanceModeCommand(byte channel, IAntConnector connector, IANTHardwareConnector antHardwareConnector) : base(channel, connector, antHardwareConnector)
        {
        }

        /// <summary>
        /// Read when the messages are built, so it must be set before InitializeMessages runs.
        /// </summary>
        public float TotalResistance { get; set; }

        protected override void InitializeMessages()
        {
            // The cast drops the fraction, so 37.9 becomes 37 and the message carries whole units
            // only; ToString still shows the unrounded value.
            AddMessage(new FecResistanceMode(Channel, (byte) TotalResistance));
        }
        
        public override string ToString()
        {
            return $"{GetType().Name}(channel:{Channel},resistance:{TotalResistance})";
        }
    }
}
