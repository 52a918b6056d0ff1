/*
 * A tracking action carrying the device model as its value.
 */
namespace ElneTia.Shared.Services.TrackedActions
{
    public class ClientDeviceModel : TrackingAction
    {
        public ClientDeviceModel(string model)
            : base(nameof(ClientDeviceModel), model) {}
    }
}
