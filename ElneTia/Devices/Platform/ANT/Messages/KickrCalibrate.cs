/*
 * Builds a 24-byte burst transfer (0x50). Its first four bytes are two fixed header bytes, a
 * rolling sequence number and the packet count 3; the other 20 bytes stay zero.
 */
using AntReferenceLibrary;
using ElneTia.Devices.HAL.ANT;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class KickrCalibrate : BurstAcknowledgeMessage
    {
        protected override byte PacketCount => 3;
        /// <summary>
        /// Static, so all instances share one counter, and every GetMessage call uses up a number.
        /// In an unchecked context it wraps from 255 to 0.
        /// </summary>
        private static byte _commandSequenceTx;
        private const byte AntplusReserved = 0x00;

        public KickrCalibrate(byte channel) : base(channel)
        {
        }

        /// <summary>
        /// Returns 0 in place of the base retry count.
        /// </summary>
        public override int MaxRetries => 0;

        public override ANTMessage GetMessage()
        {
            var data = new byte[24];
            data[0] = 0x48;
            data[1] = 0x49;
            data[2] = _commandSequenceTx++;
            data[3] = PacketCount;

            return new ANTBurstMessage
            {
                Id = (byte)ANTMessageID.BURST_TRANSFER_0x50,
                Size = (byte)data.Length,
                Data = data,
                Channel = Channel
            };
        }
    }
}
