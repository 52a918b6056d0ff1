/*
 * A tracking action carrying the given setting text as its value.
 */
namespace ElneTia.Shared.Services.TrackedActions
{
    public class ClientSettingsPowerMatch : TrackingAction
    {
        public ClientSettingsPowerMatch(string value)
            : base(nameof(ClientSettingsPowerMatch), value) { }
    }
}
