/*
 * A tracking action carrying the selected interval index, converted to text, as its value.
 */
namespace ElneTia.Shared.Services.TrackedActions
{
    public class PastRideIntervalSelected : TrackingAction
    {
        public PastRideIntervalSelected(int intervalIndex)
            : base(nameof(PastRideIntervalSelected), intervalIndex.ToString()) { } 
    }
}
