/*
 * Regenerates the stored chart image for each of a member's workout records, as a subclass of the
 * generic image fix-up command that supplies the records, the eligibility test, the image file id
 * and the image size. Items come newest first and exclude deleted records. A record qualifies only
 * when the base test passes, it is stable and synchronized, and its data file exists. Its data
 * file is then read, and the first PNG generated at the career image size is written back.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Client.Extensions;
using ElneTia.Client.Services;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;
using ElneTia.Shared.Services.Domain;
using ElneTia.Shared.Services.Interfaces;
using ElneTia.Shared.Services.Services;
using WorkoutRecord = ElneTia.Client.Domain.WorkoutRecord;

namespace ElneTia.Client.Commands
{
    public class FixUpWorkoutRecordImagesCommand : FixUpImagesCommand<WorkoutRecord>
    {
        private WorkoutRecordFileService _fileService;

        public WorkoutRecordFileService FileService => _fileService ?? (_fileService = GetDependency<WorkoutRecordFileService>());

        protected override ImageSize Size => SizeService.CareerImageParameters.Size;

        protected override bool AllowFixUp(WorkoutRecord item)
        {
            return base.AllowFixUp(item) 
                && item.State == WorkoutRecordClientState.Stable
                && item.SynchronizationState == SynchronizationState.Synchronized
                && FileStore.FileExists(item.GetDataFileId());
        }

        protected override Task FixUpAsync(WorkoutRecord item, CancellationToken cancellationToken)
        {
            var file = FileService.Read(item);

            // Outdoor rides take the chart length from the record's total ticks, and indoor rides
            // take it from the last course point's seconds. An indoor record with no course data
            // gets no image written.
            if (file.WorkoutRecord.IsOutside)
            {
                FileService.WriteImage(item, ChartImageService.GeneratePngs(file.WorkoutRecord.TotalTicks, new[] { Size }, file.CourseData, item.OriginalFtp, item.CurrentFtp, file.WorkoutData).Values.First());
            }
            else if (file.CourseData.Any())
            {
                FileService.WriteImage(item, ChartImageService.GeneratePngs(file.CourseData.Last().Seconds, new[] { Size }, file.CourseData, item.OriginalFtp, item.CurrentFtp, file.WorkoutData).Values.First());
            }

            return Task.FromResult(true);
        }

        protected override IFileId GetFileId(WorkoutRecord item) => item.GetImageFileId();

        protected override WorkoutRecord[] GetItems(Member member) => UnitOfWork.Query<WorkoutRecord>().Where(x => x.MemberId == member.Id && x.IsDeleted == false).OrderByDescending(x => x.DateTime).ToArray();
    }
}
