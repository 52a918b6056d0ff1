/*
 * Scrambles and unscrambles PowerBeam message bytes with the device id and three fixed key bytes.
 * Byte 0 is copied unchanged. Each later byte is handled one of two ways, chosen by bit 0x02 of
 * the plaintext byte before it: a flagged byte is XORed with a key byte, an unflagged one is
 * nibble-swapped and XORed with the high device id byte.
 */
namespace ElneTia.Devices.Platform.ANT.Util
{
    public class PowerBeamEncryption
    {
        #region Encryption

        //Cryptography keys

        //NEVER EVER EVER CHANGE THESE EVER
        private const int CryptKey0 = 0xEE;
        private const int CryptKey1 = 0xE9;
        private const int CryptKey2 = 0x87;

        /// <summary>
        /// message must hold at least four bytes, or indexing bytes 1 to 3 throws. rfCounter XORed
        /// with the low device id byte gives one value applied to every byte after byte 0.
        /// </summary>
        public static byte[] EncyptMessage(int deviceId, int rfCounter, byte[] message)
        {
            var encryptedMessage = new byte[message.Length];

            // Only the low 16 bits of deviceId are used; for example, deviceId 0x1234 gives
            // deviceIdByte0 0x12 and deviceIdByte1 0x34.
            var deviceIdByte0 = ((deviceId >> 8) & 0xFF);
            var deviceIdByte1 = ((deviceId >> 0) & 0xFF);

            // normal method (no encryption for byte 0)
            encryptedMessage[0] = message[0];

            // byte 1,2,3
            var deviceIdValue = deviceIdByte1 ^ rfCounter;

            // The branch is chosen from the previous plaintext byte, which DecyptMessage can
            // rebuild because it tests the previous byte it has already decrypted.
            if ((message[0] & 0x02) == 0x02)
                encryptedMessage[1] = (byte)(message[1] ^ deviceIdValue ^ CryptKey0);
            else
                encryptedMessage[1] = (byte)(SwapNibbles((byte)(message[1] ^ deviceIdValue)) ^ deviceIdByte0);

            if ((message[1] & 0x02) == 0x02)
                encryptedMessage[2] = (byte)(message[2] ^ deviceIdValue ^ CryptKey1);
            else
                encryptedMessage[2] = (byte)(SwapNibbles((byte)(message[2] ^ deviceIdValue)) ^ deviceIdByte0);

            if ((message[2] & 0x02) == 0x02)
                encryptedMessage[3] = (byte)(message[3] ^ deviceIdValue ^ CryptKey2);
            else
                encryptedMessage[3] = (byte)(SwapNibbles((byte)(message[3] ^ deviceIdValue)) ^ deviceIdByte0);

            //byte 4+
            for (var k = 4; k < message.Length; k++)
            {
                // From byte 4 onward, the flagged case uses deviceIdByte0 where bytes 1 to 3 use a
                // key byte.
                if ((message[k - 1] & 0x02) == 0x02)
                    encryptedMessage[k] = (byte)(message[k] ^ deviceIdValue ^ deviceIdByte0);
                else
                    encryptedMessage[k] = (byte)(SwapNibbles((byte)(message[k] ^ deviceIdValue)) ^ deviceIdByte0);
            }

            return encryptedMessage;
        }

        /// <summary>
        /// Undoes each byte in turn: first the flagged XOR, or the unflagged XOR followed by a
        /// nibble swap, then a final XOR with message[0] and deviceIdByte1. It takes no rfCounter
        /// argument.
        /// </summary>
        public static byte[] DecyptMessage(int deviceId, byte[] message)
        {
            var decyptedMessage = new byte[message.Length];

            //skip first byte
            var deviceIdByte0 = ((deviceId >> 8) & 0xFF);
            var deviceIdByte1 = ((deviceId >> 0) & 0xFF);

            for (var k = 1; k < message.Length; k++)
            {
                var data = message[k];

                //flagged by the previous byte: bytes 1, 2 & 3 use the keys, later bytes the device id
                if ((decyptedMessage[k - 1] & 0x02) == 0x02)
                {
                    switch (k)
                    {
                        case 1:
                            data ^= CryptKey0;
                            break;
                        case 2:
                            data ^= CryptKey1;
                            break;
                        case 3:
                            data ^= CryptKey2;
                            break;
                        default:
                            data ^= (byte)deviceIdByte0;
                            break;
                    }
                }
                //not flagged: swap the nibbles
                else
                {
                    data ^= (byte)deviceIdByte0;
                    var nippleShiftLeft = data << 4;
                    data >>= 4;
                    // Casting the int from the left shift to byte keeps only the old low nibble,
                    // now in the high position, so adding it to the right-shifted value swaps the
                    // nibbles; for example, 0xAB becomes 0xBA.
                    data += (byte)nippleShiftLeft;
                }

                //both decryption methods have to do this
                data ^= message[0];
                data ^= (byte)deviceIdByte1;

                decyptedMessage[k] = data;
            }

            return decyptedMessage;
        }

        private static byte SwapNibbles(byte item)
        {
            // Swaps the two nibbles of a byte, for example 0x3C becomes 0xC3.
            return ((byte)(((item >> 4) & 0x0f) | ((item << 4) & 0xf0)));
        }

        #endregion
    }
}
