/*
 * A mutable value type holding four byte fields, each 0 to 255.
 */
namespace ElneTia.Client.Interfaces
{
    public struct Color
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;
    }
}
