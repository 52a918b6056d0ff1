/*
 * A tracking action with its class name as event id and no value.
 */
namespace ElneTia.Shared.Services.TrackedActions
{
    public class RideContextMenuDevicesShown : TrackingAction
    {
        public RideContextMenuDevicesShown()
            : base(nameof(RideContextMenuDevicesShown)) {}
    }
}
