/*
 * Receives a device together with a newly reported ANT manufacturer id or model id.
 */
namespace ElneTia.Devices.Client.Interfaces
{
    public interface IAntDeviceIdentityChangedListener
    {
        void OnAntManufacturerIdChanged(IDevice device, int manufacturerId);

        void OnAntModelIdChanged(IDevice device, int modelId);
    }
}
