/*
 * Renders a byte array as dash-separated hex for logs, with fixed markers for null and empty input
 * and truncation after 64 bytes.
 */
using System;

namespace ElneTia.Extensions
{
    public static class ByteExtensions
    {
        public static string AsDebugString(this byte[] input)
        {
            if (input == null)
                return "<null>";

            if (input.Length == 0)
                return "<empty>";

            // Longer input shows its first 64 bytes followed by "...", so a 100-byte array prints
            // 64 hex pairs and then the ellipsis.
            if (input.Length > 64)
                return string.Concat(BitConverter.ToString(input, 0, 64), "...");

            return BitConverter.ToString(input);
        }
    }
}
