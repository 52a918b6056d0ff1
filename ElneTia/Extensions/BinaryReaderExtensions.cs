/*
 * Reads big-endian 16- and 32-bit integers from a BinaryReader, one byte at a time, storing the
 * bytes reversed so BitConverter decodes them on a little-endian host.
 */
using System;
using System.IO;

namespace ElneTia.Extensions
{
    public static class BinaryReaderExtensions
    {
        public static short ReadBigEndianInt16(this BinaryReader binaryReader)
        {
            var data = new byte[2];
            for (var i = 0; i < 2; i++)
            {
                // Bytes are placed in reverse read order. On a little-endian host, bytes 01 02
                // give 0x0102 = 258.
                data[1 - i] = binaryReader.ReadByte();
            }
            return BitConverter.ToInt16(data, 0);
        }

        public static int ReadBigEndianInt32(this BinaryReader binaryReader)
        {
            var data = new byte[4];
            for (var i = 0; i < 4; i++)
            {
                // If fewer than four bytes remain, ReadByte throws EndOfStreamException and bytes
                // already read stay consumed.
                data[3 - i] = binaryReader.ReadByte();
            }
            return BitConverter.ToInt32(data, 0);
        }
    }
}
