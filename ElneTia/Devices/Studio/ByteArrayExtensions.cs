/*
 * Returns a new array with the given items before the original ones: {3,4}.Prepend(1,2) gives
 * {1,2,3,4}, and the input is left unchanged.
 */
using System;

namespace ElneTia.Devices.Studio
{
    public static class ByteArrayExtensions
    {
        public static T[] Prepend<T>(this T[] data, params T[] newItems)
        {
            var bytes = new T[data.Length + newItems.Length];
            Array.Copy(newItems, bytes, newItems.Length);
            Array.Copy(data, 0, bytes, newItems.Length, data.Length);
            return bytes;
        }
    }
}
