/*
 * Device whose wheel circumference can be read and set as a double.
 */
namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface IHasWheelCircumference
    {
        double WheelCircumference { get; set; }
    }
}
