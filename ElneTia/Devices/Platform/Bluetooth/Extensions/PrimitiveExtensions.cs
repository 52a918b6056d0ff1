/*
 * Tests one bit, counting from 0 at the least significant end: IsBitSet(0x05, 2) is true and
 * IsBitSet(0x05, 1) is false.
 */
namespace ElneTia.Devices.Platform.Bluetooth.Extensions
{
    public static class PrimitiveExtensions
    {
        public static bool IsBitSet(this byte value, int position)
        {
            return (value & 1 << position) != 0;
        }
        public static bool IsBitSet(this ushort value, int position)
        {
            return (value & 1 << position) != 0;
        }
    }
}
