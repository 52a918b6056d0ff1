/*
 * Uploads every complete log file from the file logger and from each device file recorder as
 * application logs, all concurrently and with no cap. As with the device data upload, a static
 * flag serializes runs by polling every 500 ms and offline runs do nothing. Uploaded and empty
 * files are deleted, and failures are logged, so the file remains for the next run.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using ElneTia.Client.Api;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Studio;
using ElneTia.Interfaces;
using ElneTia.Model;

namespace ElneTia.Client.Commands
{
	[DataContract]
	class UploadLogsCommand : Command
	{
		private static bool _isRunning;

		private ApiClientContext _apiClientContext;
		private IFileLogger _logger;
		private IFileStore _fileStore;
		private INetworkConnectivityService _networkConnectivityService;

		public ApiClientContext ApiClientContext => _apiClientContext ?? (_apiClientContext = GetDependency<ApiClientContext>());
		public IFileLogger Logger => _logger ?? (_logger = GetDependency<IFileLogger>());
		public IFileStore FileStore => _fileStore ?? (_fileStore = GetDependency<IFileStore>());
		public INetworkConnectivityService NetworkConnectivityService => _networkConnectivityService ?? (_networkConnectivityService = GetDependency<INetworkConnectivityService>());

		protected override async Task ExecuteInternalAsync()
		{
			while (_isRunning) await Task.Delay(500);
			_isRunning = true;
			try
			{
				if (!NetworkConnectivityService.IsConnected) return;
				// A null result from GetAllDependencies is replaced by an empty array, so the
				// logger's own logs still upload.
				await Task.WhenAll(new ILogFileManager[] {Logger}.Concat(GetAllDependencies<IDeviceFileRecorder>() ?? new IDeviceFileRecorder[0])
																	.SelectMany(x => x.GetCompleteLogs())
				  .Select(UploadAsync)
				  .ToArray());
			}
			catch (System.Exception e)
			{
				Logger.WriteLine(e.ToString(), GetType().Name, true);
			}
			finally
			{ _isRunning = false; }
		}

		private async Task UploadAsync(LogFileInfo info)
		{
			if (!FileStore.FileExists(info.File)) return;
			try
			{
				var bytes = FileStore.ReadArray(info.File);
				// An empty file skips the upload but is still deleted below.
				if (bytes.Any())
					await ApiClientContext.ApplicationLogs.PutAsync(new AppLogModel {
						Content = bytes,
						Partition = info.Partition,
						Name = info.Name,
						Type = info.Type
					});
				FileStore.Delete(info.File);
			}
			catch (System.Exception e)
			{
				Logger.WriteLine(e.ToString(), GetType().Name, true);
			}
		}
	}
}
