/*
 * Builds the same nine-byte set-network-key command (0x46) as SetNetworkKey. It takes its eight
 * key bytes from this class's own static array, separate from the one in SetNetworkKey.
 */
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Interfaces;
using AntReferenceLibrary;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class SetSarisNetworkKey : IANTMessage
    {
        /// <summary>
        /// readonly fixes only the reference; the elements stay writable, and any change would show
        /// up in every message built afterwards.
        /// </summary>
        private static readonly byte[] SarisNetworkKey = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        private readonly byte _networkNumber;

        public SetSarisNetworkKey(byte networkNumber)
        {
            _networkNumber = networkNumber;
        }

        public ANTMessage GetMessage()
        {
            // Each call creates a fresh Data array, so callers cannot reach the static key array
            // through the message.
            return new ANTMessage
            {
                Id = (byte)ANTMessageID.NETWORK_KEY_0x46,
                Size = 9,
                Data = new byte[]
                {
                    _networkNumber,
                    SarisNetworkKey[0],
                    SarisNetworkKey[1],
                    SarisNetworkKey[2],
                    SarisNetworkKey[3],
                    SarisNetworkKey[4],
                    SarisNetworkKey[5],
                    SarisNetworkKey[6],
                    SarisNetworkKey[7]
                }
            };
        }
    }
}
