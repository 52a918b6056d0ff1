/*
 * Encodes trainer targets into binary frames. ERG and slope values pass through CommandBytes,
 * which packs the value's bits and a derived check byte into four bytes. Those four bytes are
 * spliced into a fixed template: near the end for ERG and at the start for slope. Calibration
 * returns a fixed frame with no variable part.
 */
namespace ElneTia.Devices.Platform.CompuTrainer.Devices
{
    public static class CompuTrainerCommand
    {
        public static byte[] PrepareErgCommand(int value)
        {
            byte[] commandBytes = CommandBytes(CompuTrainerMode.Erg, value);

            return new byte[] { 0x6D, 0, 0, 0x0A, 0x08, 0, 0xE0, 0x65, 0, 0, 0x0A, 0x10,
                    0, 0xE0, 0, 0, 0, 0x0A, 0x18, 0x5D, 0xC1, 0x33, 0x00, 0x00,
                    0x0A, 0x24, 0x1E, 0xE0, 0x6A, 0, 0, 0x0A, 0x2C, 0x5F, 0xE0, 0x41,
                    0, 0, 0x0A, 0x34, 0, 0xE0, 0x2D, 0, 0, 0x0A, 0x38, 0x10, 0xC2,
                    commandBytes[0], 0, 0, 0x0A, commandBytes[1], commandBytes[2], commandBytes[3] };
        }

        public static byte[] PrepareSlopeCommand(int value)
        {
            // Slopes below -9 become -99, slopes above 15 become 150, and the rest are scaled by
            // ten, so 5 gives 50 and -9 gives -90.
            if (value < -9)
            {
                value = -99;
            }
            else if (value > 15)
            {
                value = 150;
            }
            else
            {
                value *= 10;
            }

            // A negative value becomes the bitwise complement of its magnitude: -30 becomes 30,
            // stays 30 under the 11-bit mask, and ends as ~30 = -31.
            if (value < 0)
            {
                value *= -1;
                value &= 2047;
                value = ~value;
            }

            byte[] commandBytes = CommandBytes(CompuTrainerMode.Slope, value);

            return new byte[] { commandBytes[0], 0, 0, 0x16, commandBytes[1], commandBytes[2],
                    commandBytes[3], 0x59, 0, 0, 0x16, 0x10, 0, 0xE0, 0x74, 0, 0,
                    0x16, 0x18, 0x5D, 0xC1, 0x27, 0, 0, 0x16, 0x24, 0x1E, 0xE0, 0x5E,
                    0, 0, 0x16, 0x2C, 0x5F, 0xE0, 0x35, 0, 0, 0x16, 0x34, 0, 0xE0,
                    0x21, 0, 0, 0x16, 0x38, 0x10, 0xC2, 0x29, 0, 0, 0x16, 0x40, 0, 0xE0 };
        }

        public static byte[] PrepareCalibrationCommand()
        {
            return new byte[] { 0x31, 0, 0, 0x0e, 0x40, 0, 0xe0,
                0x69, 0, 0, 0x0e, 0x08, 0, 0xe0, 0x61, 0, 0, 0x0e, 0x10, 0x00,
                0xe0, 0x78, 0, 0, 0x0e, 0x18, 0x61, 0xc1, 0x4d, 0, 0, 0x0e, 0x24,
                0, 0xe0, 0x6e, 0, 0, 0x0e, 0x2c, 0x57, 0xc1, 0x3d, 0, 0, 0x0e,
                0x34, 0, 0xe0, 0x23, 0, 0, 0x0e, 0x38, 0x16, 0xc2 };
        }

        static byte[] CommandBytes(CompuTrainerMode mode, int value)
        {
            // The check byte is 0x6B minus the value's low byte and next byte, kept to 8 bits; for
            // 200 (0xC8) that is 107 - 200 - 0 = -93, masked to 0xA3.
            int checksum = 0xff & ((byte)(0x6b) - (byte)(value & 0xff) - (byte)((uint)(value & 0xff00) >> 8));
            byte v57 = (byte)(checksum >> 1);
            // The mode flag (0x40 for Erg, 0x08 for any other mode) joins value bits 9-11. Bits
            // 1-7 fill the third byte, and bits 0 and 8 plus the check's bit 0 fill the fourth;
            // the first byte holds the check's top seven bits. So 200 in Erg mode gives {0x51,
            // 0x40, 0x64, 0xE0}.
            byte v61 = (byte)((mode == CompuTrainerMode.Erg ? 0x40 : 0x8) | (byte)((value & 0xe00) >> 9));
            byte v71 = (byte)((value & 0xfe) >> 1);
            byte v73 = (byte)(((byte)((checksum & 0x01) != 0 ? 0x20 : 0x00) | ((value & 0x100) != 0 ? 0x02 : 0x00) | (byte)(value & 0x01)) | (byte)(0xc0));
            return new byte[] { v57, v61, v71, v73 };
        }
    }
}
