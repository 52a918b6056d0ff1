/*
 * A tracking action carrying the referrer as its value.
 */
namespace ElneTia.Shared.Services.TrackedActions
{
    public class ViewDeviceHelpPage : TrackingAction
    {
        public ViewDeviceHelpPage(string referrer)
            : base(nameof(ViewDeviceHelpPage), referrer) {}
    }
}
