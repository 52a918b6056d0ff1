/*
 * A tracking action carrying the duration in minutes, as text, as its value.
 */
namespace ElneTia.Shared.Services.TrackedActions
{
    public class RideCooldownExtended : TrackingAction
    {
        public RideCooldownExtended(string durationInMinutes)
            : base(nameof(RideCooldownExtended), durationInMinutes) {}
    }
}
