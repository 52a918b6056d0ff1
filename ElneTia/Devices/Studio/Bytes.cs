/*
 * Prints bytes as upper-case text in a given base.
 */
using System.Collections.Generic;
using System.Linq;

namespace ElneTia.Devices.Studio
{
    public static class Bytes
    {
        public static string Print(byte @byte, int toBase = 16)
        {
            // Padding width is toBase/8, so base 16 gives two digits (10 prints "0A") while base 2
            // gets no padding.
            return System.Convert.ToString(@byte, toBase).PadLeft(toBase / 8, '0').ToUpperInvariant();
        }

        public static string Print(byte[] array, int toBase = 16, string separator = " ")
        {
            if (array == null)
                return string.Empty;

            return string.Join(separator, array.Select(x => Print(x, toBase)));
        }

        public static string Print(List<byte[]> array, int toBase = 16, string separator = " ")
        {
            if (array == null)
                return string.Empty;

            // Bytes within an inner array are joined without a separator; the separator goes
            // between arrays, and a null list gives an empty string.
            return string.Join(separator, array.Select(x => string.Join("", x.Select(y => Print(y, toBase)))));
        }
    }
}
