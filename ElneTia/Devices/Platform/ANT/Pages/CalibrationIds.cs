/*
 * Byte calibration identifiers: request, auto-zero, success and fail codes alongside IDs for Ctf,
 * Kickr, torque capabilities, raw torque and Fec.
 */
namespace ElneTia.Devices.Platform.ANT.Pages
{
    public enum CalibrationIds : byte
    {
        Request = 0xAA,
        AutoZeroConfig = 0xAB,
        Success = 0xAC,
        Fail = 0xAF,
        Ctf = 0x10,
        Kickr = 0xF0,
        TorqueMeterCapabilities = 0x12,
        RawTorque = 0x13,
        Fec = 0x14
    }
}
