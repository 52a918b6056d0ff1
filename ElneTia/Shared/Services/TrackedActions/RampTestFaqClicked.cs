/*
 * A tracking action whose value is optional and defaults to null.
 */
namespace ElneTia.Shared.Services.TrackedActions
{
    public class RampTestFaqClicked : TrackingAction
    {
        public RampTestFaqClicked(string value = null)
            : base(nameof(RampTestFaqClicked), value) {}
    }
}
