/*
 * A tracking action carrying the device manufacturer as its value.
 */
namespace ElneTia.Shared.Services.TrackedActions
{
    public class ClientDeviceManufacturer : TrackingAction
    {
        public ClientDeviceManufacturer(string manufacturer)
            : base(nameof(ClientDeviceManufacturer), manufacturer) {}
    }
}
