using System.Threading.Tasks;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Services
{
    /// <summary>
    /// The update to the new app: the installer that the update folder's feed names, downloaded and
    /// matching the feed's size and SHA-512, is the update, and RestartApp launches it. Without an
    /// update folder no check is made.
    /// </summary>
    public class AppUpdateService : IAppUpdateService
    {
        private readonly IElectronMigrationService _migrationService;
        private readonly IElectronInstallerService _installerService;
        private readonly string _updateFolderUrl;
        private string _installerFullName;

        public AppUpdateService(IElectronMigrationService migrationService, IElectronInstallerService installerService, string updateFolderUrl)
        {
            _migrationService = migrationService;
            _installerService = installerService;
            _updateFolderUrl = updateFolderUrl;
        }

        public async Task<bool> CheckForUpdates()
        {
            if (string.IsNullOrEmpty(_updateFolderUrl))
            {
                return false;
            }

            // Null or empty when the folder names no installer or the download fails validation.
            _installerFullName = await _migrationService.GetElectronInstallerForWindowsAsync(_updateFolderUrl);
            return !string.IsNullOrEmpty(_installerFullName);
        }

        /// <summary>
        /// The app exits once the installer runs; if the launch fails the app goes on.
        /// </summary>
        public void RestartApp()
        {
            _installerService.LaunchInstallerIfExists(_installerFullName);
        }
    }
}
