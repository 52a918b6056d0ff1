/*
 * Sends a three-byte broadcast data message (0x4F): the channel, then the fixed bytes 0x01 and
 * 192. Response handling is left to the base class.
 */
using AntReferenceLibrary;
using ElneTia.Devices.HAL.ANT;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class FecCalibrate : AcknowledgeMessage
    {
        public FecCalibrate(byte channel) : base(channel)
        {
        }

        public override ANTMessage GetMessage()
        {
            return new ANTMessage()
            {
                Id = (byte) ANTMessageID.BROADCAST_DATA_0x4F,
                Size = 3,
                Data = new byte[] { Channel, 0x01, 192}
            };
        }
    }
}
