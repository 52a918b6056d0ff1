/*
 * Listener for ANT manufacturer and model ID changes that ignores both notifications.
 */
namespace ElneTia.Devices.Client.Interfaces
{
    public class NullAntDeviceIdentityChangedListener : IAntDeviceIdentityChangedListener
    {
        public void OnAntManufacturerIdChanged(IDevice device, int manufacturerId)
        {
            
        }

        public void OnAntModelIdChanged(IDevice device, int modelId)
        {
            
        }
    }
}
