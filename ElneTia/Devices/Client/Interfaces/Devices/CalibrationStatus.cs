/*
 * Calibration outcomes; Success is the default value (0), and FEC and Kickr results use this enum
 * as their status.
 */
namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public enum CalibrationStatus
    {
        Success,
        Failure,
        InProcess,
        Unknown,
    }
}
