/*
 * Resolves an installer asynchronously, from an app cast URL on Mac or from an update folder URL
 * on Windows.
 */
using System.Threading.Tasks;

namespace ElneTia.Client.Desktop.Services {
    public interface IElectronMigrationService {
        Task<string> GetElectronInstallerForMacAsync(string appCastUrl);

        Task<string> GetElectronInstallerForWindowsAsync(string updateFolderUrl);
    }
}
