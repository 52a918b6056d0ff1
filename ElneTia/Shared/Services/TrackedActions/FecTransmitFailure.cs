/*
 * A tracking action carrying the given failure data as its value.
 */
namespace ElneTia.Shared.Services.TrackedActions
{
    public class FecTransmitFailure : TrackingAction
    {
        public FecTransmitFailure(string data)
            : base(nameof(FecTransmitFailure), data) { }
    }
}
