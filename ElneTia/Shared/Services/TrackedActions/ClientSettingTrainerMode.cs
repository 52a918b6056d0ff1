/*
 * A tracking action carrying the trainer mode setting as its value.
 */
namespace ElneTia.Shared.Services.TrackedActions
{
    public class ClientSettingTrainerMode : TrackingAction
    {
        public ClientSettingTrainerMode(string trainerMode)
            : base(nameof(ClientSettingTrainerMode), trainerMode) {}
    }
}
