/*
 * Returns the forward step between two readings of a wrapping 16-bit counter. For example, 65530
 * followed by 4 gives 10.
 */
namespace ElneTia.Devices.Extensions
{
    public static class UshortExtensions
    {
        public static ushort GetDifference(this ushort currentVal, ushort previousVal)
        {
            var difference = (ushort)(currentVal - previousVal);
            if (previousVal > currentVal)
                difference = (ushort)(65535 + difference + 1);
            return difference;
        }
    }
}
