/*
 * Calibratable device with a nullable integer offset that callers can read or set.
 */
namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface IOffsetCalibratable : ICalibratable
    {
        int? Offset { get; set; }
    }
}
