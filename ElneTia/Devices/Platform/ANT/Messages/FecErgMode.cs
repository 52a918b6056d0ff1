/*
 * Builds a nine-byte broadcast data message that carries a target power on the given channel. It
 * uses the target power page id from AntFecReferenceLibrary and allows up to three BLE-over-ANT
 * send attempts.
 */
using AntReferenceLibrary;
using ElneTia.Devices.HAL.ANT;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    /// <summary>
    /// Sets a target power in ERG mode. Only the two low bytes of the int are sent.
    /// </summary>
    public class FecErgMode : AcknowledgeMessage
    {
        /// <summary>
        /// The value is stored as given; it is only narrowed when GetMessage encodes it.
        /// </summary>
        private readonly int _targetPower;

        public FecErgMode(byte channel, int targetPower) : base(channel)
        {
            _targetPower = targetPower;
        }

        public override ANTMessage GetMessage()
        {
            // The power is written low byte first, so 250 goes out as 0xFA then 0x00, and -1 goes
            // out as 0xFF, 0xFF.
            return new ANTMessage()
            {
                Id = (byte) ANTMessageID.BROADCAST_DATA_0x4F,
                Size = 9,
                Data = new byte[] 
                { 
                    Channel, 
                    (byte)AntFecReferenceLibrary.ANTMessageID.TargetPower_0x31, 
                    0xFF, 
                    0xFF, 
                    0xFF, 
                    0xFF, 
                    0xFF, 
                    (byte)(_targetPower & 0xFF), 
                    (byte)((_targetPower >> 8) & 0xFF)
                },
                BleOverAntMaxSendAttempts = 3
            };
        }
    }
}
