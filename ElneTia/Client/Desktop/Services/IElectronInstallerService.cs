using static ElneTia.Client.Desktop.Services.ElectronMigrationService;
using System.IO;
using System.Threading.Tasks;

namespace ElneTia.Client.Desktop.Services {
    public interface IElectronInstallerService {
        /// <summary>
        /// Folder where the installer for the newer app is stored.
        /// </summary>
        string GetInstallerFolder();

        /// <summary>
        /// With a null name, the installer is looked up by default.
        /// </summary>
        ElectronInstallerResult LaunchInstallerIfExists(string installerFullName = null);

        /// <summary>
        /// Saves the loaded installer (remote stream if migration model is remote or local file if local) to specified latest model location
        /// If the models specified are null they will default to electron migration default model and default electron latest download location (MigrationService default model)
        /// </summary>
        Task<string> SaveFilesAsync(ElectronMigrationModel migrationModel, ElectronLatestModel latestModel, Stream remoteInstallerStream);
        /// <summary>
        /// When false, reason tells why the installer is not usable.
        /// </summary>
        bool ValidateInstaller(out string reason);
    }
}
