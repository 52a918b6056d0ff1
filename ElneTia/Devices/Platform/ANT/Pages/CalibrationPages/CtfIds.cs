/*
 * Byte identifiers for Ctf calibration messages; Ack has the same value, 0xAC, as
 * CalibrationIds.Success.
 */
namespace ElneTia.Devices.Platform.ANT.Pages.CalibrationPages
{
    public enum CtfIds : byte
    {
        Offset = 0x01,
        Slope = 0x02,
        Serial = 0x03,
        Ack = 0xAC
    }
}
