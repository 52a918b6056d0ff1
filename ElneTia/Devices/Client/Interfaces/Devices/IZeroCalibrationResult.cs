/*
 * Offset calibration result that also reports the auto-zero status.
 */
namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface IZeroCalibrationResult : IOffsetCalibrationResult<CalibrationStatus>
    {
        AutoZeroStatus AutoZeroStatus { get; }
    }
}
