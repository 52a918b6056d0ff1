/*
 * Device needing a settable double rider weight, matching IDeviceController.SetRiderWeight.
 */
namespace ElneTia.Devices.Client.Interfaces
{
    public interface IRequiresRiderWeight
    {
        double RiderWeight { get; set; }
    }
}
