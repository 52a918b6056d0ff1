/*
 * A tracking action carrying the duration in minutes, as text, as its value.
 */
namespace ElneTia.Shared.Services.TrackedActions
{
    public class RideIntervalExtended : TrackingAction
    {
        public RideIntervalExtended(string durationInMinutes)
            : base(nameof(RideIntervalExtended), durationInMinutes) {}
    }
}
