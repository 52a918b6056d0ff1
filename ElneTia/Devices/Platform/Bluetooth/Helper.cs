/*
 * Byte helpers for Bluetooth payloads. They cover hex conversion in the dashed form that
 * BitConverter produces, little-endian integer reads that return 0 when too few bytes remain, and
 * a lookup from a service UUID to a short device type code.
 */
using System;
using System.Linq;

namespace ElneTia.Devices.Platform.Bluetooth
{
    public static class Helper
    {
        public static string ByteArrayToHexString(byte[] ba)
        {
            return BitConverter.ToString(ba);
        }

        /// <summary>
        /// Reverses ByteArrayToHexString: "0A-FF" gives {0x0A, 0xFF}. A part that isn't hex, or is
        /// above FF, throws.
        /// </summary>
        public static byte[] HexStringToByteArray(string hex)
        {
            return hex.Trim().Split('-').Select(s => Convert.ToByte(s, 16)).ToArray();
        }

        /// <summary>
        /// Reads little-endian and advances offset by 2: {0x34, 0x12} at 0 gives 0x1234 and leaves
        /// offset at 2. With fewer than two bytes left it returns 0 and leaves offset unchanged, so
        /// 0 can mean either missing data or a real zero.
        /// </summary>
        public static ushort ToUInt16(byte[] ba, ref int offset)
        {
            if (offset + 1 >= ba.Length)
            {
                return 0;
            }

            return (ushort) (ba[offset++] | ba[offset++] << 8);
        }

        /// <summary>
        /// Same read, but the increment only changes the local copy, so the caller's offset stays
        /// where it was.
        /// </summary>
        public static ushort ToUInt16(byte[] ba, int offset)
        {
            if (offset + 1 >= ba.Length)
            {
                return 0;
            }

            return (ushort) (ba[offset++] | ba[offset] << 8);
        }

        public static uint ToUInt32(byte[] ba, ref int offset)
        {
            if (offset + 3 >= ba.Length)
            {
                return 0;
            }

            // The top byte is cast to uint before shifting, so a high bit lands in bit 31 without
            // passing through a signed int. For example, {0x78, 0x56, 0x34, 0x12} gives
            // 0x12345678.
            return (uint) (ba[offset++] | ba[offset++] << 8 | ba[offset++] << 16) | (uint)ba[offset++] << 24;
        }

        public static uint ToUInt32(byte[] ba, int offset)
        {
            if (offset + 3 >= ba.Length)
            {
                return 0;
            }

            return (uint) (ba[offset++] | ba[offset++] << 8) | (uint)ba[offset++] << 16 | (uint)ba[offset] << 24;
        }

        public static short ToInt16(byte[] ba, ref int offset)
        {
            if (offset + 1 >= ba.Length)
            {
                return 0;
            }

            // The cast wraps into the signed range: {0xFF, 0xFF} gives -1.
            return (short) (ba[offset++] | ba[offset++] << 8);
        }

        public static short ToInt16(byte[] ba, int offset)
        {
            if (offset + 1 >= ba.Length)
            {
                return 0;
            }

            return (short) (ba[offset++] | ba[offset] << 8);
        }

        /// <summary>
        /// Returns "pw", "hr" or "spcd" for the three matching services and string.Empty otherwise;
        /// a null uuid makes SequenceEqual throw.
        /// </summary>
        public static string GetDeviceTypeByServiceId(byte[] uuid)
        {
            if (ServiceUuids.CyclingPower.SequenceEqual(uuid))
            {
                return "pw";
            }

            if (ServiceUuids.HeartRate.SequenceEqual(uuid))
            {
                return "hr";
            }

            if (ServiceUuids.CyclingSpeedCadence.SequenceEqual(uuid))
            {
                return "spcd";
            }

            return string.Empty;
        }
    }
}
