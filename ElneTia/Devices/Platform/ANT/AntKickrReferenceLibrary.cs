/*
 * Byte message identifiers for Kickr commands and calibration replies; each member name ends in
 * its hex value, and the byte base type keeps every value one byte wide.
 */
namespace ElneTia.Devices.Platform.ANT
{
    public static class AntKickrReferenceLibrary
    {
        public enum ANTMessageID : byte
        {
            CalibrationRequest_0x49 = 0x49,
            SpindownComplete_0x51 = 0x51,
            SpindownResult_0x5A = 0x5A,
            BasicResistance_0x40 = 0x40,
            TargetPower_0x42 = 0x42,
            Standard_0x41 = 0x41,
            Kickr_ADV_BURST_DATA_Hack_72_0x48 = 0x48
        }
    }
}
