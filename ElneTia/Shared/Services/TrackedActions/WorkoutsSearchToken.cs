/*
 * A tracking action carrying the workout search token as its value.
 */
namespace ElneTia.Shared.Services.TrackedActions
{
    public class WorkoutsSearchToken : TrackingAction
    {
        public WorkoutsSearchToken(string searchToken)
            : base(nameof(WorkoutsSearchToken), searchToken) {}
    }
}
