/*
 * Explicit numeric codes for the stop or pause procedure and for reported spin-down status.
 */
namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public enum StopOrPauseProcedure
    {
        Stop = 0x01,
        Pause = 0x02,
    }

    public enum SpinDownStatus
    {
        SpinDownRequested = 0x01,
        Success = 0x02,
        Error = 0x03,
        StopPedaling = 0x04,
    }
}
