/*
 * Applies the image fix-up to the member's workouts. The data file of each eligible workout is
 * read and charted into a single PNG at the workout image size, and that PNG is written as the
 * workout's image.
 */
namespace ElneTia.Client.Commands
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using ElneTia.Client.Domain;
    using ElneTia.Client.Extensions;
    using ElneTia.Client.Interfaces;
    using ElneTia.Interfaces;
    using ElneTia.Shared.Services.Interfaces;
    using ElneTia.Shared.Services.Services;

    public class FixUpWorkoutImagesCommand : FixUpImagesCommand<Workout>
    {
        private IWorkoutFileReaderFactory _fileReaderFactory;
        private IWorkoutFileService _fileService;

        public IWorkoutFileReaderFactory FileReaderFactory
            => _fileReaderFactory ?? (_fileReaderFactory = this.GetDependency<IWorkoutFileReaderFactory>());

        public IWorkoutFileService FileService => _fileService ?? (_fileService = this.GetDependency<IWorkoutFileService>());

        protected override ImageSize Size => SizeService.WorkoutImageParameters.Size;

        /// <summary>
        /// Outside workouts and workouts without a stored data file are skipped, because the chart
        /// is drawn from that data file.
        /// </summary>
        protected override bool AllowFixUp(Workout item)
            => base.AllowFixUp(item) && item.Type != Workout.OutsideWorkoutType &&
                FileStore.FileExists(item.GetDataFileId());

        protected override Task FixUpAsync(Workout item, CancellationToken cancellationToken)
        {
            var reader = FileReaderFactory.Read(item);
            // Only one size is requested, so the first value of the result is the PNG for Size.
            var pngBytes = ChartImageService.GeneratePngs(
                reader.TotalTicks,
                new[] { Size },
                reader.CourseData()).Values.First();
            FileService.WriteImage(item, pngBytes);
            // The work is done synchronously and the cancellation token is never consulted; the
            // returned task is already complete.
            return Task.FromResult(true);
        }

        protected override IFileId GetFileId(Workout item)
            => item.GetImageFileId();

        protected override Workout[] GetItems(Member member)
            => UnitOfWork
                .GetRepository<IWorkoutRepository, Workout>()
                .Get(member)
                .OrderBy(x => x.Name)
                .ToArray();
    }
}
