/*
 * A tracking action carrying the given data text as its value.
 */
namespace ElneTia.Shared.Services.TrackedActions
{
    public class Windows10SupportsBle : TrackingAction
    {
        public Windows10SupportsBle(string data)
            : base(nameof(Windows10SupportsBle), data) {}
    }
}
