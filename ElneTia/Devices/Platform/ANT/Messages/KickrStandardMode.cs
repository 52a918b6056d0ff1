/*
 * Builds an 18-byte burst transfer that carries one level byte at index 16. It follows the shared
 * header of two fixed bytes, a sequence number and the packet count 3.
 */
using AntReferenceLibrary;
using ElneTia.Devices.HAL.ANT;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class KickrStandardMode : BurstAcknowledgeMessage
    {
        private readonly byte _level;
        /// <summary>
        /// Static and separate from the other burst classes' counters, so this sequence advances
        /// only when this class builds a message.
        /// </summary>
        private static byte _commandSequenceTx;
        private const byte AntplusReserved = 0x00;
        protected override byte PacketCount => 3;

        public KickrStandardMode(byte channel, byte level) : base(channel)
        {
            _level = level;
        }

        public override ANTMessage GetMessage()
        {
            var data = new byte[18];
            data[0] = 0x48;
            data[1] = 0x41;
            data[2] = _commandSequenceTx++;
            data[3] = PacketCount;
            // The level byte is passed through unchanged, with no range check.
            data[16] = _level;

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
