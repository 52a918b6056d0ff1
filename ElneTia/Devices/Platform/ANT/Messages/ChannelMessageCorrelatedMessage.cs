/*
 * Adds a message-ID test to the channel match. A response correlates only when its first byte
 * names the channel, its response ID is 0x40 and its MessageId equals the ID given here.
 */
using AntReferenceLibrary;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public abstract class ChannelMessageCorrelatedMessage : ChannelCorrelatedMessage
    {
        protected ChannelMessageCorrelatedMessage(byte channel, ANTMessageID messageId):base(channel)
        {
            MessageId = messageId;
        }

        public ANTMessageID MessageId { get; }

        public override bool CorrelatesToResponse(AntResponse response)
        {
            // The base channel test runs first, so a reply for another channel is rejected before
            // the ID tests.
            return base.CorrelatesToResponse(response) && response.ResponseId == (byte)ANTMessageID.Response_0x40 && response.MessageId == MessageId;
        }
    }
}
