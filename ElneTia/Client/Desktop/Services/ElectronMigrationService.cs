/*
 * Looks for a newer desktop installer and downloads it for a later launch. A folder's
 * Electron.json names the installer folder, and that folder's latest YAML (Windows, or the Mac
 * package) lists the installer file. The file is streamed into the installer service, which saves
 * it with the YAML data and then checks its size and SHA-512 on disk. On Mac the app's appcast is
 * checked first, and migration continues only when the appcast version equals the running version.
 */
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace ElneTia.Client.Desktop.Services
{
    /// <summary>
    /// Called from the installed wrapper to determine if a migration to the latest electron wrapper is upon the
    /// machine.  Will download all appropriate installers to the local folder to be called when the application is closed.
    /// </summary>
    public class ElectronMigrationService : IElectronMigrationService
    {
        private readonly FileLogWriter _logger;
        private readonly IElectronInstallerService _electronInstallerService;
        private readonly IHttpGetClient _httpGetClient;
        private readonly IReportingService _reportingService;
        private readonly ISystemInfoProvider _systemInfoProvider;

        public ElectronMigrationService(IFileLogger logger, IElectronInstallerService electronInstallerService, IHttpGetClient httpGetClient, IReportingService reportingService, ISystemInfoProvider systemInfoProvider)
        {
            _logger = new FileLogWriter(logger, nameof(ElectronMigrationService));
            _electronInstallerService = electronInstallerService ?? throw new System.ArgumentNullException(nameof(electronInstallerService));
            _httpGetClient = httpGetClient ?? throw new System.ArgumentNullException(nameof(httpGetClient));
            _reportingService = reportingService ?? throw new System.ArgumentNullException(nameof(reportingService));
            _systemInfoProvider = systemInfoProvider ?? throw new System.ArgumentNullException(nameof(systemInfoProvider));
        }

        /// <summary>
        /// Return contract: null when Electron.json, its folder URL or the latest YAML is missing,
        /// or when validation fails; the saved installer path on success; and an empty string when
        /// any step throws, after the exception is logged and reported as a warning.
        /// </summary>
        private async Task<string> GetElectronInstallerAsync(string updateFolderUrl, bool isRunningOnMac)
        {
            try
            {
                var migrationModel = await GetMigrationModelAsync(updateFolderUrl);
                if (migrationModel == null)
                {
                    return null;
                }

                var latestModel = await GetLatestModelAsync(migrationModel, isRunningOnMac);
                if (latestModel == null)
                {
                    return null;
                }

                return await GetLatestInstaller(migrationModel, latestModel);
            }
            catch (System.Exception e)
            {
                _logger.WriteLine($"GetElectronInstallerAsync. Action: Exception, ExMessage: {e.Message}");
                _reportingService.LogAndReport(nameof(ElectronMigrationService), e, ReportSeverity.Warning);
            }

            return string.Empty;
        }

        public async Task<string> GetElectronInstallerForMacAsync(string appCastUrl)
        {
            var result = await _httpGetClient.GetStringAsync(appCastUrl);
            if (result.StatusCode == System.Net.HttpStatusCode.OK)
            {
                // The null-conditional chain reads the first item's enclosure; any missing element
                // leaves sparkleVersion null, which counts as a mismatch unless the app version is
                // also null.
                var doc = XDocument.Parse(result.Content).Element("rss")?.Element("channel")?.Element("item")?.Element("enclosure");
                string sparkleVersion = doc?.Attribute(XName.Get("version", "http://www.andymatuschak.org/xml-namespaces/sparkle"))?.Value;

                // A mismatch returns null and logs that the appcast update is expected; a non-OK
                // status skips this check, and migration goes on.
                if (sparkleVersion != _systemInfoProvider.Version)
                {
                    _logger.WriteLine($"GetElectronInstallerForMacAsync. Action: SparkleUpdateExpected, SparkleVersion: {sparkleVersion}, AppVersion: {_systemInfoProvider.Version}");
                    return null;
                }
            }
            else
            {
                _logger.WriteLine($"GetElectronInstallerForMacAsync. Action: AppCastNotFound, HttpResult: {result.StatusCode}");
            }

            // Note, this is coupled to the appCastUrl format
            var updateUrlFolder = appCastUrl.Replace("/appcast.xml", string.Empty);

            return await GetElectronInstallerAsync(updateUrlFolder, isRunningOnMac: true);
        }

        public Task<string> GetElectronInstallerForWindowsAsync(string updateFolderUrl) => GetElectronInstallerAsync(updateFolderUrl, isRunningOnMac: false);

        private async Task<ElectronLatestModel> GetLatestModelAsync(ElectronMigrationModel migrationModel, bool isRunningOnMac)
        {
            // By fetching from Electron's version support, we are able to ignore auto-update differences between Mac/Windows
            string strUrl = isRunningOnMac ? migrationModel.LatestMacUrl : migrationModel.LatestUrl;
            // Content is checked rather than status, so any non-empty body is parsed.
            var result = await _httpGetClient.GetStringAsync(strUrl);
            if (string.IsNullOrWhiteSpace(result.Content))
            {
                _logger.WriteLine($"GetLatestModelAsync. Action: ContentNotFound, StatusCode: {result.StatusCode}");
                return null;
            }

            // CamelCase naming maps YAML keys such as sha512 onto these properties, and unknown
            // keys are ignored instead of failing deserialization.
            var stringReader = new DeserializerBuilder()
                .IgnoreUnmatchedProperties()
                .WithNamingConvention(new CamelCaseNamingConvention())
                .Build();
            var model = stringReader.Deserialize<ElectronLatestModel>(result.Content);
            _logger.WriteLine($"GetLatestModelAsync. Action: LatestFound, Version: {model.Version}, FileName: {model.Path}");
            return model;
        }

        private async Task<ElectronMigrationModel> GetMigrationModelAsync(string updateUrlFolder)
        {
            // Electron.json is expected directly under the given folder; a blank
            // InstallerFolderUrl makes the model unusable, so null is returned.
            var result = await _httpGetClient.GetStringAsync($"{updateUrlFolder}/Electron.json");
            if (string.IsNullOrWhiteSpace(result.Content))
            {
                _logger.WriteLine($"GetMigrationModelAsync. Action: ContentNotFound, StatusCode: {result.StatusCode}");
                return null;
            }

            var migrationModel = JsonConvert.DeserializeObject<ElectronMigrationModel>(result.Content);
            _logger.WriteLine($"GetMigrationModelAsync. Action: MigrationFound, LatestUrl: {migrationModel.InstallerFolderUrl}");
            if (string.IsNullOrWhiteSpace(migrationModel.InstallerFolderUrl))
            {
                return null;
            }

            return migrationModel;
        }

        private async Task<string> GetLatestInstaller(ElectronMigrationModel migrationModel, ElectronLatestModel latestModel)
        {
            string installerFullName;
            // Only the first file entry is downloaded, relative to InstallerFolderUrl; an empty
            // Files array throws here, which the caller turns into an empty string.
            using (var remoteStream = await _httpGetClient.GetStreamAsync($"{migrationModel.InstallerFolderUrl}/{latestModel.Files[0].Url}"))
            {
                installerFullName = await _electronInstallerService.SaveFilesAsync(migrationModel, latestModel, remoteStream);
            }

            // Validation re-reads the saved JSON and installer from disk, and it deletes both
            // files on a size or hash mismatch.
            if (!_electronInstallerService.ValidateInstaller(out string reason))
            {
                _logger.WriteLine($"GetLatestInstaller. Action: InstallerInvalid, {reason}", indexWithLogEntries: true);
                return null;
            }

            _logger.WriteLine($"GetLatestInstaller. Action: InstallerValid, InstallerFullName: {installerFullName}");
            return installerFullName;
        }

        public class ElectronLatestModel
        {
            public ElectronLatestModel()
            {
                // Starting with an empty array means a YAML without files leaves Files empty
                // rather than null.
                Files = new ElectronLatestFileModel[] { };
            }

            public string Version { get; set; }

            public string Path { get; set; }

            public string Sha512 { get; set; }

            public System.DateTime ReleaseDate { get; set; }

            public ElectronLatestFileModel[] Files { get; set; }
        }

        /// <summary>
        /// ValidateInstaller compares the downloaded file against Size and Sha512, and Url is
        /// relative to InstallerFolderUrl.
        /// </summary>
        public class ElectronLatestFileModel
        {
            public string Sha512 { get; set; }
            public long Size { get; set; }
            public string Url { get; set; }
        }

        public class ElectronMigrationModel
        {
            public string InstallerFolderUrl { get; set; }
            /// <summary>
            /// Both YAML URLs derive from the folder, so an InstallerFolderUrl of updates/v2 gives
            /// updates/v2/latest.yml and updates/v2/latest-mac-pkg.yml.
            /// </summary>
            public string LatestUrl => $"{InstallerFolderUrl}/latest.yml";
            public string LatestMacUrl => $"{InstallerFolderUrl}/latest-mac-pkg.yml";
        }
    }
}
