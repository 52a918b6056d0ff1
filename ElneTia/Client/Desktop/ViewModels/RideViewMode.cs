/*
 * Ride display modes: full, minimal or video; Full is the default value.
 */
namespace ElneTia.Client.Desktop.ViewModels {
    public enum RideViewMode {
        Full,
        Minimal,
        Video
    }
}
