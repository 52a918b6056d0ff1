namespace ElneTia.Devices.Platform.CompuTrainer.Devices
{
    /// <summary>
    /// Unpacks a 7-byte frame. The top bit of each byte is not data, so the low bits of b6 supply
    /// one extra bit for each of the other fields.
    /// </summary>
    public class CompuTrainerTelemetry
    {
        public readonly int ss1;
        public readonly int ss2;
        public readonly int ss3;
        public readonly int buttons;
        public readonly int type;
        public readonly int value8;
        public readonly int value12;

        public CompuTrainerTelemetry(byte[] bytes)
        {
            var b0 = bytes[0];
            var b1 = bytes[1];
            var b2 = bytes[2];
            var b3 = bytes[3];
            var b4 = bytes[4];
            var b5 = bytes[5];
            var b6 = bytes[6];

            // drop the first bit and append the 6th bit of b6
            ss1 = b0 << 1 | (b6 & 32) >> 5;
            // drop the first bit and append the 5th bit of b6
            ss2 = b1 << 1 | (b6 & 16) >> 4;
            // drop the first bit and append the 4th bit of b6
            ss3 = b2 << 1 | (b6 & 8) >> 3;

            // Swaps the two nibbles; for example, 0x1A becomes 0xA1. Only the low 8 bits are kept,
            // so the shifted-in bit 8 is lost.
            var left = ss1 & 15;
            var right = ss1 & 240;
            ss1 = left << 4 | right >> 4;

            left = ss2 & 15;
            right = ss2 & 240;
            ss2 = left << 4 | right >> 4;

            left = ss3 & 15;
            right = ss3 & 240;
            ss3 = left << 4 | right >> 4;

            //// drop the first bit and append the 3rd bit of b6
            buttons = b3 << 1 | (b6 & 4) >> 2;

            // Four bits of b4, giving a type of 0..15.
            type = (b4 & 120) >> 3;
            value8 = (b5 & 0x7F) << 1 | (b6 & 1);
            // Gives 12 bits: value8 is bits 0-7, b6 bit 1 becomes bit 8, and b4 bits 0-2 become
            // bits 9-11.
            value12 = value8 | (b4 & 0x7) << 9 | (b6 & 2) << 7;
        }
    }
}
