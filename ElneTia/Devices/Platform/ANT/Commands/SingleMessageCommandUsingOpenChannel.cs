/*
 * Lets any single IANTMessage be sent as a command on an existing channel, and the message type
 * also names the command in logs.
 */
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Interfaces;

namespace ElneTia.Devices.Platform.ANT.Commands
{
    public class SingleMessageCommandUsingOpenChannel : ANTCommandUsingChannel
    {
        public SingleMessageCommandUsingOpenChannel(byte channel, IAntConnector connector, IANTHardwareConnector antHardwareConnector) : base(channel, connector, antHardwareConnector)
        {
        }

        /// <summary>
        /// Must be set before InitializeMessages runs and before ToString, which reads its type
        /// name.
        /// </summary>
        public IANTMessage Message { get; set; }

        protected override void InitializeMessages()
        {
            AddMessage(Message);
        }

        public override string ToString()
        {
            return Message.GetType().Name;
        }
    }
}
