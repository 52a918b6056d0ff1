/*
 * Builds the channel message-period command (0x43) for one channel. The base class ties replies to
 * it by channel, by response ID 0x40 and by this message ID.
 */
using AntReferenceLibrary;
using ElneTia.Devices.HAL.ANT;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class AssignMessagePeriod : ChannelMessageCorrelatedMessage
    {
        private readonly ushort _period;

        public AssignMessagePeriod(byte channel, ushort period) : base(channel, ANTMessageID.CHANNEL_MESG_PERIOD_0x43)
        {
            _period = period;
        }

        public override ANTMessage GetMessage()
        {
            // The 16-bit period goes out little-endian: 8192 (0x2000) is sent as 0x00, 0x20.
            return new ANTMessage()
            {
                Id = (byte) MessageId,
                Size = 3,
                Data = new byte[] { Channel, (byte)(_period & 0xFF), (byte)((_period >> 8) & 0xFF) }
            };
        }
    }
}
