/*
 * Claims every ANT response whose message id is the channel-status id; Handle reads the status
 * byte at index 2.
 */
using AntReferenceLibrary;

namespace ElneTia.Devices.Platform.ANT.Handlers
{
    public class ChannelStatusHandler : IAntHandler
    {
        public bool CanHandle(AntResponse response)
        {
            return response.MessageId == ANTMessageID.CHANNEL_STATUS_0x52;
        }

        public void Handle(AntResponse response, MasterAntHandler masterAntHandler)
        {
            var status = response.MessageContents[2];
        }
    }
}
