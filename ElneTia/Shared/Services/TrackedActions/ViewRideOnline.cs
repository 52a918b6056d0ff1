/*
 * A tracking action carrying the workout record id as its value.
 */
namespace ElneTia.Shared.Services.TrackedActions
{
    public class ViewRideOnline : TrackingAction
    {
        public ViewRideOnline(string workoutRecordId)
            : base(nameof(ViewRideOnline), workoutRecordId) {}
    }
}
