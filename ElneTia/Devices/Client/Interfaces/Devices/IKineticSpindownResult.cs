/*
 * Calibration result with a kinetic spindown status and a non-nullable float time.
 */
namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface IKineticSpindownResult : ICalibrationResult<KineticSpindownStatus>
    {
        float Time { get; }
    }
}
