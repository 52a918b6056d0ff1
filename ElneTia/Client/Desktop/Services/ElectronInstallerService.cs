using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ElneTia.Client.Desktop.Services
{
    /// <summary>
    /// Provides access to the base folder selected when calling the update service install method, combines with the file
    /// name to determine the local full path.
    /// </summary>
    public class ElectronInstallerService : IElectronInstallerService
    {
        /// <summary>
        /// Value some older runtimes report for Unix; it is treated the same as PlatformID.Unix.
        /// </summary>
        private const int LegacyUnixPlatformId = 128;

        public string GetInstallerFolder() => Path.Combine(Path.GetTempPath(), "ElneTia");

        private string GetInstallerFullName() => Path.Combine(
            GetInstallerFolder(), $"ElneTia-Electron.{(IsRunningOnMac() ? "pkg" : "exe")}");

        private string GetLatestFullName() => Path.Combine(GetInstallerFolder(), "ElneTia-Electron.json");

        /// <summary>
        /// Any Unix-like platform, Linux included, is treated as Mac here, which selects the .pkg
        /// file name.
        /// </summary>
        private bool IsRunningOnMac()
        {
            PlatformID id = Environment.OSVersion.Platform;
            if (id == PlatformID.Unix || (int)id == LegacyUnixPlatformId) return true;
            return false;
        }

        /// <summary>
        /// Attempts to launch the locally cached installed based off the default folder and file name saved when
        /// calling the download installer method.
        /// </summary>
        /// <remarks>
        /// This method can fail to launch for many different reasons, including failure to find the local file and
        /// launching the file itself.  Any failures will be reported in the result as an exception, otherwise the
        /// application will exit.
        /// </remarks>
        /// <param name="installerFullName">
        /// The local fully qualified path to the installer.
        /// </param>
        /// <returns>
        /// The result model, to ensure a valid result always use the exception property for error reporting.
        /// </returns>
        public ElectronInstallerResult LaunchInstallerIfExists(string installerFullName = null)
        {
            var result = new ElectronInstallerResult();
            try
            {
                // A null or blank argument falls back to the default temp-folder installer path.
                if (string.IsNullOrWhiteSpace(installerFullName))
                {
                    installerFullName = GetInstallerFullName();
                }
                result.InstallerFullName = installerFullName;

                var installerFile = new FileInfo(installerFullName);
                var process = Process.Start(result.InstallerFullName);

                // Gives the installer half a second to fail fast; one that exits in that time is
                // treated as a rollback rather than a launch.
                Thread.Sleep(500);

                //the installer might rollback an install and exit silently without any message
                //continue if it exited, filed will be checked on start up
                if (process?.HasExited == true)
                {
                    result.Error = "InstallerExited";
                    // The installer is deleted, but the latest json is kept, so the next
                    // validation reports the installer as missing.
                    installerFile.Delete();

                    return result;
                }

                //only when the process didn't exit do we remove the the local installer and quit the app
                var localLatestFile = new FileInfo(GetLatestFullName());
                // Removing the json before exiting means the next start sees no pending update and
                // does not relaunch it.
                localLatestFile.Delete();

                Environment.Exit(0);
            }
            catch (Exception e)
            {
                result.Exception = e;
                // Written relative to the current directory, using ticks to keep file names
                // unique.
                File.WriteAllText($"Fatal-{DateTime.UtcNow.Ticks}.txt", e.ToString());
            }
            return result;
        }

        /// <summary>
        /// Attempts to launch the locally cached installed based off the default folder and file name saved when
        /// calling the download installer method.
        /// </summary>
        /// <remarks>
        /// This method can fail to launch for many different reasons, including failure to find the local file and
        /// launching the file itself.  If the installer launches, the application will exit.
        /// </remarks>
        /// <param name="installerFullName">
        /// The local fully qualified path to the installer.
        /// </param>
        /// <returns>
        /// The result model.
        /// </returns>
        public ElectronInstallerResult LaunchMacInstallerIfExists(string installerFullName = null)
        {
            var result = new ElectronInstallerResult();
            if (string.IsNullOrWhiteSpace(installerFullName))
            {
                installerFullName = GetInstallerFullName();
            }
            result.InstallerFullName = installerFullName;

            var installerFile = new FileInfo(installerFullName);
            if (!installerFile.Exists)
            {
                result.Error = "InstallerDoesNotExist";
                return result;
            }

            // Opens the package through the system "open" command. Start failures are not caught
            // here, unlike the Windows path.
            Process.Start("open", installerFullName);

            var localLatestFile = new FileInfo(GetLatestFullName());
            localLatestFile.Delete();

            Environment.Exit(0);

            // Never reached on success, since Exit ends the process first.
            return result;
        }

        /// <summary>
        /// Installs the latest installer to the user's local temporary folder, overwriting the latest json file
        /// and overwriting the existing installed setup file if it exists.
        /// </summary>
        /// <remarks>
        /// This method only downloads the installer executable as provided to an intermediate folder.  This service
        /// can not perform an copy of the temporary items to the installed location.  The implementing application
        /// needs to perform these operations so that a rollback can occur.  For example, if the system can not copy
        /// the appropriate files over, the locally installed application will still function normally.
        /// </remarks>
        /// <param name="latestModel">
        /// The latest model, known to be out of date or not being present at the current disk.
        /// </param>
        /// <param name="remoteInstallerStream">
        /// A stream used to signal remote installer download, received from the response when making the remote call.
        /// </param>
        public async Task<string> SaveFilesAsync(ElectronMigrationService.ElectronMigrationModel migrationModel, ElectronMigrationService.ElectronLatestModel latestModel, Stream remoteInstallerStream)
        {
            string installerFullName = GetInstallerFullName();
            string localLatestFullName = GetLatestFullName();

            // The old json is deleted before the download starts, so a failed or interrupted
            // download can never validate against stale metadata.
            FileInfo localLatestFile = new FileInfo(localLatestFullName);
            if (localLatestFile.Exists)
            {
                localLatestFile.Delete();
            }

            DirectoryInfo installerFolder = new DirectoryInfo(GetInstallerFolder());
            if (!installerFolder.Exists)
            {
                installerFolder.Create();
            }

            // The json is written before the installer, so an interrupted installer copy leaves a
            // size mismatch that ValidateInstaller catches.
            using (var stream = localLatestFile.CreateText())
            {
                await stream.WriteAsync(JsonConvert.SerializeObject(latestModel));
            }

            // FileMode.Create truncates any previous installer at this path.
            using (var localStream = new FileStream(installerFullName, FileMode.Create))
            {
                await remoteInstallerStream.CopyToAsync(localStream);
            }

            return installerFullName;
        }

        /// <summary>
        /// Matches disk state with latest definition, the installer file length, its SHA-512 and latest json file need to
        /// match what the current installer state is.  This is evaluated if the user or machine is quit and the
        /// setup never finishes, which would mean the user can restart the app, and the setup would attempt to bypass
        /// inadvertently.
        /// </summary>
        /// <param name="reason">
        /// The reason if it fails, null if it passes, useful for logging.
        /// </param>
        /// <returns>
        /// True if valid, otherwise false.
        /// </returns>
        public bool ValidateInstaller(out string reason)
        {
            var localLatestFile = new FileInfo( GetLatestFullName());
            if (!localLatestFile.Exists)
            {
                reason = "Reason: LatestJsonDoesNotExist";
                return false;
            }

            var installerFile = new FileInfo(GetInstallerFullName());
            if (!installerFile.Exists)
            {
                reason = "Reason: InstallerDoesNotExist";
                return false;
            }

            ElectronMigrationService.ElectronLatestModel localLatestModel = JsonConvert.DeserializeObject<ElectronMigrationService.ElectronLatestModel>(File.ReadAllText(localLatestFile.FullName));
            // Only the first file entry is checked; an empty Files array throws here rather than
            // failing validation.
            if (installerFile.Length != localLatestModel.Files[0].Size)
            {
                // On a mismatch both files are deleted so the next check starts clean.
                // FileInfo.Length stays cached, so the reason still reports the length it read.
                localLatestFile.Delete();
                installerFile.Delete();

                reason = $"Reason: InstallerLengthInvalid, LengthActual: {installerFile.Length}, LengthExpected: {localLatestModel.Files[0].Size}";
                return false;
            }

            if (!Sha512Matches(installerFile.FullName, localLatestModel.Files[0].Sha512))
            {
                localLatestFile.Delete();
                installerFile.Delete();

                reason = "Reason: InstallerSha512Invalid";
                return false;
            }

            reason = null;
            return true;
        }

        /// <summary>
        /// Accepts the expected hash as base64, compared case-sensitively, or as hex, compared
        /// case-insensitively. A blank expected value never matches.
        /// </summary>
        private static bool Sha512Matches(string fileFullName, string expectedSha512)
        {
            if (string.IsNullOrWhiteSpace(expectedSha512))
            {
                return false;
            }

            byte[] actual;
            using (var sha512 = SHA512.Create())
            using (var stream = File.OpenRead(fileFullName))
            {
                actual = sha512.ComputeHash(stream);
            }

            string expected = expectedSha512.Trim();
            if (string.Equals(Convert.ToBase64String(actual), expected, StringComparison.Ordinal))
            {
                return true;
            }

            // BitConverter produces "AB-CD-..." pairs; removing the dashes gives plain hex.
            string hex = BitConverter.ToString(actual).Replace("-", string.Empty);
            return string.Equals(hex, expected, StringComparison.OrdinalIgnoreCase);
        }
    }
}
