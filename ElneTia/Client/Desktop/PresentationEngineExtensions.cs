using System.Linq;
using ElneTia.Client.Desktop.ViewModels;

namespace ElneTia.Client.Desktop
{
    public static class PresentationEngineExtensions
    {
        /// <summary>
        /// True once the main region is up and the shell content no longer shows the log in or
        /// sync screen.
        /// </summary>
        public static bool IsPastLoginAndSync(this IPresentationEngine presentationEngine)
        {
            return presentationEngine.RegionExists(RegionNames.Main)
                   && !presentationEngine.ItemsInRegion(RegionNames.ShellContent).Any(item => item is LoginViewModel || item is SyncViewModel);
        }
    }
}
