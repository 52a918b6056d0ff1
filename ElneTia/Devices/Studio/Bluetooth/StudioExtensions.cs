/*
 * Order-sensitive equality of two arrays of byte arrays, compared element by element.
 */
using ElneTia.Devices.Studio;

namespace ElneTia.Devices.Studio.Bluetooth
{
    public static class StudioExtensions
    {
        /// <summary>
        /// Both outer arrays and every inner array must be non-null; two empty outer arrays are
        /// equal, while {{1},{2}} and {{2},{1}} are not.
        /// </summary>
        public static bool ContentEquals(this byte[][] arr, byte[][] other)
        {
            if (arr.Length != other.Length)
                return false;

            for (var i = 0; i < arr.Length; i++)
            {
                if (arr[i].Length != other[i].Length)
                    return false;

                for (var j = 0; j < arr[i].Length; j++)
                    if (arr[i][j] != other[i][j])
                        return false;
            }

            return true;
        }
    }
}
