/*
 * Builds the one-byte unassign-channel command (0x41). A reply is accepted when it names this
 * command and this channel and carries code 0x00 or 0x15 in its third content byte.
 */
using AntReferenceLibrary;
using ElneTia.Devices.HAL.ANT;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class UnassignChannel : AcknowledgeMessage
    {
        public UnassignChannel(byte channel) : base(channel)
        {
        }

        public override ANTMessage GetMessage()
        {
            return new ANTMessage()
            {
                Id = (byte) ANTMessageID.UNASSIGN_CHANNEL_0x41,
                Size = 1,
                Data = new[] { Channel }
            };
        }

        /// <summary>
        /// Unlike the correlated classes, it does not test the response ID. 0x15 is the decimal 21
        /// named below.
        /// </summary>
        public override bool CheckResponse(AntResponse response)
        {
            // code (21) indicates the channel was already unassigned.  Treat as success
            return response.MessageId == ANTMessageID.UNASSIGN_CHANNEL_0x41 && response.MessageContents[0] == Channel && (response.MessageContents[2] == 0x00 || response.MessageContents[2] == 0x15);
        }
    }
}
