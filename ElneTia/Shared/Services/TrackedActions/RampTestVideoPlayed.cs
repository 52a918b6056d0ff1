/*
 * A tracking action with its class name as event id and no value.
 */
namespace ElneTia.Shared.Services.TrackedActions
{
    public class RampTestVideoPlayed : TrackingAction
    {
        public RampTestVideoPlayed()
            : base(nameof(RampTestVideoPlayed)) {}
    }
}
