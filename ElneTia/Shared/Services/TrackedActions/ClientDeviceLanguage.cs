/*
 * A tracking action carrying the device language as its value.
 */
namespace ElneTia.Shared.Services.TrackedActions
{
    public class ClientDeviceLanguage : TrackingAction
    {
        public ClientDeviceLanguage(string language)
            : base(nameof(ClientDeviceLanguage), language) {}
    }
}
