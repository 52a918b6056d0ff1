/*
 * Builds a nine-byte broadcast data message that carries a total resistance byte on the given
 * channel. It uses the basic resistance page id and allows up to three BLE-over-ANT send attempts.
 */
using AntReferenceLibrary;
using ElneTia.Devices.HAL.ANT;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    /// <summary>
    /// Sets total resistance as a single raw byte placed after six 0xFF filler bytes.
    /// </summary>
    public class FecResistanceMode : AcknowledgeMessage
    {
        private readonly byte _totalResistance;

        /// <summary>
        /// No scaling or range check is applied, so any byte from 0 to 255 is passed through
        /// unchanged.
        /// </summary>
        public FecResistanceMode(byte channel, byte totalResistance) : base(channel)
        {
            _totalResistance = totalResistance;
        }

        public override ANTMessage GetMessage()
        {
            // The channel comes first, so the page id sits at index 1 and the resistance at index
            // 8, the last of the nine entries that Size counts.
            return new ANTMessage()
            {
                Id = (byte) ANTMessageID.BROADCAST_DATA_0x4F,
                Size = 9,
                Data = new byte[]
                {
                    Channel,
                    (byte)AntFecReferenceLibrary.ANTMessageID.BasicResistance_0x30,
                    255,
                    255,
                    255,
                    255,
                    255,
                    255,
                    _totalResistance
                },
                BleOverAntMaxSendAttempts = 3
            };
        }
    }
}
