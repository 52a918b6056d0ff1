/*
 * Byte helpers for wrap-around counter deltas, matching byte arrays by content, and testing bit
 * flags.
 */
using System.Collections.Generic;
using System.Linq;

namespace ElneTia.Devices.Extensions
{
    public static class ByteExtensions
    {
        public static byte GetDifference(this byte currentVal, byte previousVal)
        {
            // Wraps modulo 256, so a counter that rolled over still gives the forward step. For
            // example, current 3 after previous 250 yields 9.
            var difference = (byte)(currentVal - previousVal);
            if (previousVal > currentVal)
                difference = (byte)(255 + difference + 1);
            return difference;
        }

        public static bool Contains(this IEnumerable<byte[]> enumerable, byte[] bytes)
        {
            // Compares element by element with SequenceEqual, not by reference.
            return enumerable.Any(x => x.SequenceEqual(bytes));
        }

        public static bool IsFlagSet(this byte value, byte flag) => (value & flag) != 0;

        /// <summary>
        /// Position 0 is the least significant bit.
        /// </summary>
        public static bool IsFlagSetAtPosition(this byte value, byte position) => (value & (1 << position)) != 0;
    }
}
