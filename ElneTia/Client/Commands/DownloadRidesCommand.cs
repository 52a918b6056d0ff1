/*
 * Downloads ride data files for the signed-in member's workout records, newest first, and skips
 * any record whose data file is already stored. Cancel stops the loop and cancels the download in
 * progress.
 */
namespace ElneTia.Client.Commands
{
    using System.Linq;
    using System.Threading.Tasks;
    using ElneTia.Client.Domain;
    using ElneTia.Client.Extensions;
    using ElneTia.Client.Interfaces;
    using ElneTia.Interfaces;

    public class DownloadRidesCommand : Command
    {
        private IJob<WorkoutRecord> _outstandingDownload;
        private IRideDownloadService _downloadService;
        private IFileStore _fileStore;

        public IRideDownloadService DownloadService =>
            _downloadService ?? (_downloadService = this.GetDependency<IRideDownloadService>());

        public IFileStore FileStore => _fileStore ?? (_fileStore = this.GetDependency<IFileStore>());

        protected override async Task ExecuteInternalAsync()
        {
            var member = this.GetDependency<IMemberService>().CurrentMember;
            // With no signed-in member there is nothing to download, and the command ends quietly.
            if (member == null)
                return;

            await DownloadRecordsAsync(member);
        }

        /// <summary>
        /// Only the current job is cancelled here; the loop itself stops at its next
        /// IsCancellationRequested check.
        /// </summary>
        protected override void CancelInternal()
            => _outstandingDownload?.Cancel();

        private async Task DownloadRecordsAsync(Member member)
        {
            var records = UnitOfWork.Query<WorkoutRecord>()
                .Where(x => x.MemberId == member.Id && !x.IsDeleted)
                .OrderByDescending(x => x.DateTime)
                .ToArray();

            foreach (var record in records)
            {
                if (IsCancellationRequested)
                    return;

                // Files that already exist are never downloaded again, so a rerun fetches only
                // what is missing.
                if (FileStore.FileExists(record.GetDataFileId()))
                    continue;

                // Failures, including a job that was cancelled, are swallowed so one bad record
                // does not stop the rest.
                try
                {
                    // The job is stored in a field before it is awaited so that CancelInternal can
                    // reach it.
                    await (_outstandingDownload = DownloadService.Download(record, 0));
                }
                catch
                {
                }
            }
        }
    }
}
