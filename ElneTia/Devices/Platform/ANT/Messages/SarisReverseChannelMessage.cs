/*
 * Sends caller-supplied encrypted bytes as an extended acknowledged message (0x4E) with the
 * channel byte in front. An EVENT_TX (0x03) event counts as success.
 */
using System.Linq;
using AntReferenceLibrary;
using ElneTia.Devices.HAL.ANT;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class SarisReverseChannelMessage : AcknowledgeMessage
    {
        private readonly byte[] _encryptedData;
        public SarisReverseChannelMessage(byte channel, byte[] encryptedData) : base(channel)
        {
            _encryptedData = encryptedData;
        }

        public override ANTMessage GetMessage()
        {
            // Copying into a list lets the channel go in front without changing the caller's
            // array. Size is the payload length plus one.
            var dataAsList = _encryptedData.ToList();
            dataAsList.Insert(0, Channel);

            return new ANTMessage
            {
                Id = (byte)ANTMessageID.SEND_EXT_ACKNOWLEDGED_0x4E,
                Size = (byte)dataAsList.Count,
                Data = dataAsList.ToArray()
            };
        }

        public override bool CheckResponse(AntResponse response)
        {
            return CheckForExpectedEvent(response, ANTEventID.EVENT_TX_0x03);
        }
    }
}
