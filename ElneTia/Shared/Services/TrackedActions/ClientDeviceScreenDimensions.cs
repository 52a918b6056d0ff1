/*
 * A tracking action carrying the screen dimensions text as its value.
 */
namespace ElneTia.Shared.Services.TrackedActions
{
    public class ClientDeviceScreenDimensions : TrackingAction
    {
        public ClientDeviceScreenDimensions(string dimensions)
            : base(nameof(ClientDeviceScreenDimensions), dimensions) {}
    }
}
