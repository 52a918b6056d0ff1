/*
 * Generic calibration result that adds an integer offset; the status type parameter is covariant.
 */
namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface IOffsetCalibrationResult<out TStatus> : ICalibrationResult<TStatus>
    {
        int Offset { get; }
    }
}
