/*
 * Offset calibration result with a CalibrationStatus and an added float Time.
 */
namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface IKickrCalibrationResult : IOffsetCalibrationResult<CalibrationStatus>
    {
        float Time { get;  }
    }
}
