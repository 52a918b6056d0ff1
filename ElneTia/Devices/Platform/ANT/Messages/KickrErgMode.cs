/*
 * Builds a 19-byte burst transfer that carries a target power. The payload starts with two fixed
 * header bytes, a per-class sequence number and the packet count 3. The power follows as a
 * little-endian 16-bit value at bytes 16 and 17.
 */
using AntReferenceLibrary;
using ElneTia.Devices.HAL.ANT;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class KickrErgMode : BurstAcknowledgeMessage
    {
        private readonly int _targetPower;
        /// <summary>
        /// Each burst class has its own static counter, so this sequence runs apart from the
        /// others. Each GetMessage call advances it.
        /// </summary>
        private static byte _commandSequenceTx;
        private const byte AntplusReserved = 0x00;
        protected override byte PacketCount => 3;

        public KickrErgMode(byte channel, int targetPower) : base(channel)
        {
            _targetPower = targetPower;
        }

        public override ANTMessage GetMessage()
        {
            var data = new byte[19];
            data[0] = 0x48;
            data[1] = 0x42;
            data[2] = _commandSequenceTx++;
            data[3] = PacketCount;
            // Only the low 16 bits of the int are sent: 250 becomes 0xFA, 0x00.
            data[16] = (byte)_targetPower;
            data[17] = (byte)(_targetPower >> 8);

            return new ANTBurstMessage
            {
                Channel = Channel,
                Id = (byte)ANTMessageID.BURST_TRANSFER_0x50,
                Size = (byte)data.Length,
                Data = data
            };
        }
    }
}
