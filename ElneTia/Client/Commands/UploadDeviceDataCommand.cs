/*
 * Uploads recorded device data files from the device data container to the server, at most four
 * per run and concurrently. A static flag shared by every instance makes a new run poll every 500
 * ms until the previous run ends, and a run is skipped when offline. Each uploaded or empty file
 * is deleted, while a failed one stays for a later run.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using ElneTia.Client.Api;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Services;
using ElneTia.Interfaces;
using ElneTia.Model;

namespace ElneTia.Client.Commands
{
	[DataContract]
	class UploadDeviceDataCommand : Command
	{
		private static bool _isRunning;

		private static readonly int _maxFilesPerUpload = 4;

		private ApiClientContext _apiClientContext;
		private IFileLogger _logger;
		private IFileStore _fileStore;
		private INetworkConnectivityService _networkConnectivityService;

		public ApiClientContext ApiClientContext => _apiClientContext ?? (_apiClientContext = GetDependency<ApiClientContext>());
		public IFileLogger Logger => _logger ?? (_logger = GetDependency<IFileLogger>());
		public IFileStore FileStore => _fileStore ?? (_fileStore = GetDependency<IFileStore>());
		public INetworkConnectivityService NetworkConnectivityService => _networkConnectivityService ?? (_networkConnectivityService = GetDependency<INetworkConnectivityService>());

		// File name scheme for device data files is [memberId]_[workoutRecordGuid]_[name].extension
		private DeviceDataModel CreateModel(IFileId fileId)
		{
			byte[] bytes = FileStore.ReadArray(fileId);

			// An empty file produces no model, and UploadAsync then deletes it without uploading.
			if (!bytes.Any()) return null;

			// A name a_b_c yields MemberId a, WorkoutRecordGuid b and Name c; fewer than three
			// parts throws IndexOutOfRangeException, which UploadAsync logs.
			var parts = fileId.Name.Split('_');

			return new DeviceDataModel {
				Content = bytes,
				MemberId = parts[0],
				WorkoutRecordGuid = parts[1],
				Name = parts[2]
			};
		}

		protected override async Task ExecuteInternalAsync()
		{
			while (_isRunning) await Task.Delay(500);
			_isRunning = true;
			try
			{
				if (!NetworkConnectivityService.IsConnected) return;
				await Task.WhenAll(FileStore.GetFiles(DeviceDataRecorder.Container, "*.json.gz")
											.ToArray()
											.Take(_maxFilesPerUpload)
											.Select(UploadAsync)
											.ToArray());
			}
			catch (System.Exception e)
			{
				// Errors are logged rather than rethrown, and finally clears the flag so that
				// later runs don't wait forever.
				Logger.WriteLine(e.ToString(), GetType().Name, true);
			}
			finally
			{ _isRunning = false; }
		}

		private async Task UploadAsync(IFileId fileId)
		{
			if (!FileStore.FileExists(fileId)) return;
			try
			{
				var model = CreateModel(fileId);
				if (model != null)
					await ApiClientContext.DeviceData.PutAsync(model);
				FileStore.Delete(fileId);
			}
			catch (System.Exception e)
			{
				Logger.WriteLine(e.ToString(), GetType().Name, true);
			}
		}
	}
}
