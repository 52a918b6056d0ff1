/*
 * Byte message identifiers in the Fec library; each member name ends in its own hex value, so the
 * name and the value can be checked against each other.
 */
namespace ElneTia.Devices.Platform.ANT
{
    public static class AntFecReferenceLibrary
    {
        public enum ANTMessageID : byte
        {
            CalibrationRequest_0x01 = 0x01,
            BasicResistance_0x30 = 0x30,
            TargetPower_0x31 = 0x31,
            UserConfiguration_0x37 = 0x37
        }

    }
}
