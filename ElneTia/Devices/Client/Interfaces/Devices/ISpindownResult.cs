/*
 * Spindown outcome with a required float time and an optional temperature and offset.
 */
namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface ISpindownResult : ICalibrationResult<CalibrationStatus>
    {
        float Time { get; }
        float? Temperature { get; }
        int? Offset { get; }
    }
}
