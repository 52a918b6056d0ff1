/*
 * Builds the one-byte close-channel command (0x4C). It counts as done only when the expected
 * EVENT_CHANNEL_CLOSED (0x07) event arrives.
 */
using AntReferenceLibrary;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Messages;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class CloseChannel : AcknowledgeMessage
    {
        public CloseChannel(byte channel) : base(channel)
        {
        }

        /// <summary>
        /// Returns 10 in place of the base class value; the base class decides how this count is
        /// used.
        /// </summary>
        public override int WaitResponses => 10;

        public override ANTMessage GetMessage()
        {
            return new ANTMessage()
            {
                Id = (byte) ANTMessageID.CLOSE_CHANNEL_0x4C,
                Size = 1,
                Data = new[] { Channel }
            };
        }

        public override bool CheckResponse(AntResponse response)
        {
            return CheckForExpectedEvent(response, ANTEventID.EVENT_CHANNEL_CLOSED_0x07);
        }
    }
}
