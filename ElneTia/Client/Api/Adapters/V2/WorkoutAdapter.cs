/*
 * Turns a V2 workout model into the client domain Workout. It copies scalar fields and converts
 * zone names into boolean flags. It then replaces the workout's tag rows through the unit of work.
 * For every type except the outside workout type, it also writes the workout data file and a chart
 * image at the same time. The image is built by parsing the raw data into lines and reading them
 * with the client workout reader. A PNG is then rendered at the single configured workout image
 * size. All four services are required, and null arguments throw.
 */
namespace ElneTia.Client.Api.Adapters.V2
{
    using System;
    using System.Linq;
    using ElneTia.Adapter;
    using ElneTia.Client.Domain;
    using System.Threading.Tasks;
    using Interfaces;
    using ElneTia.Shared.Services;
    using Extensions;
    using Model;
    using ElneTia.Model.V2;
    using Services;
    using ElneTia.Interfaces;
    using Shared.Services.Domain;
    using Shared.Services.Interfaces;
    using Workout = ElneTia.Client.Domain.Workout;

    public class WorkoutAdapter : SyncAdapter<Workout, WorkoutModel>
    {
        private readonly IChartImageService _chartImageService;
        private readonly IFakeIntervalService _fakeIntervalService;
        private readonly IWorkoutFileService _fileService;
        private readonly IImageSizeService _sizeService;

        public WorkoutAdapter(
            IAccessor accessor,
            IWorkoutFileService fileService,
            IFakeIntervalService fakeIntervalService,
            IChartImageService chartImageService,
            IImageSizeService sizeService)
            : base(accessor)
        {
            this._chartImageService = chartImageService ?? throw new ArgumentNullException(nameof(chartImageService));
            this._fakeIntervalService = fakeIntervalService ?? throw new ArgumentNullException(nameof(fakeIntervalService));
            this._fileService = fileService ?? throw new ArgumentNullException(nameof(fileService));
            this._sizeService = sizeService ?? throw new ArgumentNullException(nameof(sizeService));
        }

        protected override Task Adapt(WorkoutModel model, Workout entity)
        {
            entity.Id = model.Id;
            entity.AverageFtpPercent = model.AverageFtpPercent;
            entity.ClientSupportLevel = model.ClientSupportLevel;
            entity.Created = model.Created;
            entity.Description = model.Description;
            entity.WorkoutAlternateDescription = model.WorkoutAlternateDescription;
            entity.FtpMultiplier = model.FtpMultiplier;
            entity.Goals = model.Goals;
            entity.HasText = model.HasText;
            entity.HasVideo = model.HasVideo;
            entity.IntensityFactor = model.IntensityFactor;
            entity.IsActive = model.IsActive;
            // Each flag is set from whether model.Zones contains that zone's name. Zone names not
            // listed here set no flag.
            entity.IsAnaerobic = model.Zones.Contains("Anaerobic");
            entity.IsEndurance = model.Zones.Contains("Endurance");
            entity.IsSprint = model.Zones.Contains("Sprint");
            entity.IsSweetSpot = model.Zones.Contains("SweetSpot");
            entity.IsTempo = model.Zones.Contains("Tempo");
            entity.IsThreshold = model.Zones.Contains("Threshold");
            entity.IsVO2Max = model.Zones.Contains("VO2Max");
            entity.MemberId = model.MemberId;
            entity.Name = model.Name;
            // Whole seconds of the duration, so 3600.5 s gives 3600.
            entity.TotalTicks = (int)model.Duration.TotalSeconds;
            entity.Tss = model.Tss;
            entity.Type = model.Type;
            entity.Updated = model.Updated;
            entity.VideoInstructionLink = model.VideoInstructionLink;
            entity.VideoPreviewLink = model.VideoPreviewLink;
            entity.VideoPublisherId = model.VideoPublisherId;

            // Runs synchronously and commits before any file work starts, and it runs for outside
            // workouts too.
            ProcessWorkoutWorkoutTags(model.Id, model.WorkoutTags);

            // Outside workouts get no data file or image. For all others, both writes start
            // together, and the returned task completes when both finish, or faults if either
            // fails.
            return model.Type == Workout.OutsideWorkoutType
                ? Task.CompletedTask
                : Task.WhenAll(
                    this._fileService.WriteAsync(entity, model.Data),
                    this.GenerateImageAsync(model, entity)
                );
        }

        /// <summary>
        /// Builds the chart from the same data that is written to the workout file, so the image
        /// matches the stored workout.
        /// </summary>
        private Task GenerateImageAsync(WorkoutModel model, Workout entity)
        {
            var lines = WorkoutFileReader.ToLines(model.Data);
            var reader = new WorkoutFileReaderFactory.ClientWorkoutFileReader(entity, this._fakeIntervalService, lines);
            // Only one size is requested, so the result holds a single image and First takes it.
            return this._fileService.WriteImageAsync(entity, this._chartImageService.GeneratePngs(
                reader.TotalTicks,
                new[] { this._sizeService.WorkoutImageParameters.Size },
                reader.CourseData()).Values.First());
        }

        /// <summary>
        /// Deletes every existing tag row for the workout, then saves one row per model tag, all in
        /// one commit. A null array leaves the workout with no tags.
        /// </summary>
        private void ProcessWorkoutWorkoutTags(int workoutId, WorkoutWorkoutTagModel[] model)
        {
            this.UnitOfWork.DeleteAll<WorkoutWorkoutTag>(x => x.WorkoutId == workoutId);
            if (model != null)
            {
                foreach (var m in model)
                {
                    this.SaveWorkoutWorkoutTag(m);
                }
            }

            // Also reached when the model is null, so the deletion alone still takes effect.
            this.UnitOfWork.Commit();
        }

        private void SaveWorkoutWorkoutTag(WorkoutWorkoutTagModel model)
        {
            // Ids and the workout id come from the model rather than being generated, so the saved
            // rows keep the server's keys.
            this.UnitOfWork.Save(this.UnitOfWork.Create<WorkoutWorkoutTag>(w =>
            {
                w.Id = model.Id;
                w.WorkoutId = model.WorkoutId;
                w.SortOrder = model.SortOrder;
                w.Updated = model.Updated;
                w.WorkoutTagId = model.WorkoutTagId;
            }));
        }
    }
}
