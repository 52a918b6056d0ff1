using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Start
{
    /// <summary>
    /// Stands in for the WPF shell's launcher of the workout creator, a separate Windows program
    /// that is not installed here: it is reported missing, so the library offers its download.
    /// </summary>
    public class DesktopAppLauncher : IAppLauncher
    {
        public bool IsWorkoutCreatorInstalled(bool forceCheck = false) => false;

        public void LaunchWorkoutCreator()
        {
        }
    }
}
