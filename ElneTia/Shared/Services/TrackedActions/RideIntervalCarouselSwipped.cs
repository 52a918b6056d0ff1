/*
 * A tracking action carrying the carousel position, as text, as its value.
 */
namespace ElneTia.Shared.Services.TrackedActions
{
    public class RideIntervalCarouselSwipped : TrackingAction
    {
        public RideIntervalCarouselSwipped(string position)
            : base(nameof(RideIntervalCarouselSwipped), position) {}
    }
}
