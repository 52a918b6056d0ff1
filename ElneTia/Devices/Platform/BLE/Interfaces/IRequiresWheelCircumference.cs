/*
 * Lets a device receive a wheel circumference value as a double.
 */
namespace ElneTia.Devices.Platform.BLE.Interfaces
{
    public interface IRequiresWheelCircumference
    {
        void SetWheelCircumference(double value);
    }
}
