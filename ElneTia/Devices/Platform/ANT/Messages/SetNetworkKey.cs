/*
 * Builds the set-network-key command (0x46). The nine-byte payload holds the network number,
 * followed by the eight bytes of the static key array copied one element at a time.
 */
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Interfaces;
using AntReferenceLibrary;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class SetNetworkKey : IANTMessage
    {
        /// <summary>
        /// Static and shared by all instances. GetMessage copies its bytes into a new array on each
        /// call, so this array itself is never handed out.
        /// </summary>
        private static readonly byte[] NetworkKey = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        private readonly byte _networkNumber;

        public SetNetworkKey(byte networkNumber)
        {
            _networkNumber = networkNumber;
        }

        public ANTMessage GetMessage()
        {
            // Size 9 is the network-number byte plus the eight key bytes.
            return new ANTMessage
            {
                Id = (byte)ANTMessageID.NETWORK_KEY_0x46,
                Size = 9,
                Data = new byte[]
                {
                    _networkNumber,
                    NetworkKey[0],
                    NetworkKey[1],
                    NetworkKey[2],
                    NetworkKey[3],
                    NetworkKey[4],
                    NetworkKey[5],
                    NetworkKey[6],
                    NetworkKey[7]
                }
            };
        }
    }
}
