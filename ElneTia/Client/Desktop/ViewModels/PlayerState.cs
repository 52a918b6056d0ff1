/*
 * Player states; Stopped is first, so it is the default value.
 */
namespace ElneTia.Client.Desktop.ViewModels {
    public enum PlayerState {
        Stopped,
        Running,
        Paused
    }
}
