/*
 * Offset calibration result using the shared CalibrationStatus enum, plus a float time.
 */
namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface IPowerBeamCalibrationResult : IOffsetCalibrationResult<CalibrationStatus>
    {
        float Time { get; }
    }
}
