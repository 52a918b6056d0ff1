/*
 * Sends a three-byte broadcast data message (0x4F): the channel, then 0x01 and 0xAA. It has the
 * same shape as FecCalibrate and differs only in the last byte.
 */
using AntReferenceLibrary;
using ElneTia.Devices.HAL.ANT;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class ManualCalibrate : AcknowledgeMessage
    {
        public ManualCalibrate(byte channel) : base(channel)
        {
        }

        public override ANTMessage GetMessage()
        {
            return new ANTMessage()
            {
                Id = (byte)ANTMessageID.BROADCAST_DATA_0x4F,
                Size = 3,
                Data = new byte[] {Channel, 0x01, 0xAA}
            };
        }
    }
}
