/*
 * Builds the one-byte open-channel command (0x4B). The inherited check accepts a reply only if it
 * names this channel, has response ID 0x40 and carries this message ID.
 */
using AntReferenceLibrary;
using ElneTia.Devices.HAL.ANT;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class OpenChannel : ChannelMessageCorrelatedMessage
    {
        public OpenChannel(byte channel) : base(channel, ANTMessageID.OPEN_CHANNEL_0x4B)
        {
        }

        public override ANTMessage GetMessage()
        {
            return new ANTMessage()
            {
                Id = (byte) MessageId,
                Size = 1,
                Data = new byte[] { Channel }
            };
        }
    }
}
