/*
 * Turns a resistance fraction into a value from 0 to 16383. It sends that value in a 19-byte burst
 * transfer with the same four-byte header as the other burst commands, placed little-endian at
 * bytes 16 and 17.
 */
using AntReferenceLibrary;
using ElneTia.Devices.HAL.ANT;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class KickrResistanceMode : BurstAcknowledgeMessage
    {
        private float _totalResistance;
        private static byte _commandSequenceTx;
        private const byte AntplusReserved = 0x00;
        protected override byte PacketCount => 3;

        public KickrResistanceMode(byte channel, float totalResistance) : base(channel)
        {
            _totalResistance = totalResistance;
        }

        public override ANTMessage GetMessage()
        {
            // The code clamps a local copy to 0..1. Out-of-range input still gives a value in
            // range, and the stored field stays as given.
            var totalResistance = _totalResistance;

            if (totalResistance < 0)
            {
                totalResistance = 0;
            }

            if (totalResistance > 1)
            {
                totalResistance = 1;
            }

            // The scale is inverted: 1.0 maps to 0, and 0.0 maps to 16383.
            totalResistance = (float) (1.0 - totalResistance);

            // Example: 0.25 becomes 0.75, and 0.75 × 16383 = 12287.25, which truncates to 12287
            // (0x2FFF). That is sent as 0xFF, 0x2F.
            var resistanceValue = (short)(totalResistance * 16383);

            var data = new byte[19];
            data[0] = 0x48;
            data[1] = 0x40;
            data[2] = _commandSequenceTx++;
            data[3] = PacketCount;
            data[16] = (byte)resistanceValue;
            data[17] = (byte)(resistanceValue >> 8);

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
