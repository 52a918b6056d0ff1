/*
 * Builds a nine-byte broadcast data message for the user configuration page. It carries the weight
 * in hundredths, followed by fixed values for the remaining bytes.
 */
using AntReferenceLibrary;
using ElneTia.Devices.HAL.ANT;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class FecUserConfiguration : AcknowledgeMessage
    {
        /// <summary>
        /// Only the low 16 bits of this value are encoded by GetMessage.
        /// </summary>
        private readonly int _weight;

        /// <summary>
        /// Weight is kept in hundredths and cast truncates, so 72.345 becomes 7234 and is sent as
        /// 0x42 then 0x1C.
        /// </summary>
        public FecUserConfiguration(byte channel, double weight) : base(channel)
        {
            _weight = (int)(weight * 100);
        }

        public override ANTMessage GetMessage()
        {
            // Unlike the ERG and resistance messages, this one sets no BleOverAntMaxSendAttempts.
            // The last five data bytes are constants that never depend on the weight.
            return new ANTMessage()
            {
                Id = (byte) ANTMessageID.BROADCAST_DATA_0x4F,
                Size = 9,
                Data = new byte[]
                {
                    Channel, 
                    (byte)AntFecReferenceLibrary.ANTMessageID.UserConfiguration_0x37,
                    (byte)(_weight & 0xFF),
                    (byte)((_weight >> 8) & 0xFF),
                    255,
                    143,
                    12,
                    70,
                    0
                }
            };
        }
    }
}
