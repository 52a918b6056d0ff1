/*
 * ANT battery status codes from 0x00 to 0x07; 0x00 and 0x06 are reserved and 0x07 is invalid.
 */
namespace ElneTia.Devices.Platform.ANT.Pages
{

    public enum AntBatteryStatus
    {
        Reserved = 0x00,
        New = 0x01,
        Good = 0x02,
        Ok = 0x03,
        Low = 0x04,
        Critical = 0x05,
        ReservedForFutureUse = 0x06,
        Invalid = 0x07
    }
}
