/*
 * A tracking action carrying the search token as its value.
 */
namespace ElneTia.Shared.Services.TrackedActions
{
    public class CareerSearchToken : TrackingAction
    {
        public CareerSearchToken(string searchToken)
            : base(nameof(CareerSearchToken), searchToken) {}
    }
}
