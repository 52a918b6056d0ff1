/*
 * A tracking action carrying the duration in minutes, as text, as its value.
 */
namespace ElneTia.Shared.Services.TrackedActions
{
    public class RideWarmupExtended : TrackingAction
    {
        public RideWarmupExtended(string durationInMinutes)
            : base(nameof(RideWarmupExtended), durationInMinutes) {}
    }
}
