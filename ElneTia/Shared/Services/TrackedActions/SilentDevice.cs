/*
 * A tracking action carrying the given device info text as its value.
 */
namespace ElneTia.Shared.Services.TrackedActions
{
    public class SilentDevice : TrackingAction
    {
        public SilentDevice(string deviceInfo)
            : base(nameof(SilentDevice), deviceInfo) {}
    }
}
