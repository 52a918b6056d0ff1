/*
 * Regenerates per-member images for items of type T once per application version. A run waits for
 * any other run of the same T and reads two GlobalSetting values. It then rebuilds each image that
 * is missing, wrongly sized or due for forced regeneration, and records the version only if every
 * item succeeded. Subclasses supply the items, their file ids, the target size and the drawing
 * step, and can veto items through AllowFixUp.
 */
namespace ElneTia.Client.Commands
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using ElneTia.Client.Domain;
    using ElneTia.Client.Interfaces;
    using ElneTia.Client.Services;
    using ElneTia.Extensions;
    using ElneTia.Interfaces;
    using ElneTia.Shared.Services.Interfaces;
    using ElneTia.Shared.Services.Services;

    public abstract class FixUpImagesCommand<T> : Command
    {
        /// <summary>
        /// Because this is static in a generic class, one flag is shared by all instances of the
        /// same closed type T but not across different T.
        /// </summary>
        private static bool _isRunning;

        private IChartImageService _chartImageService;
        private IImageSizeService _sizeService;
        private IFileStore _fileStore;
        private FileLogWriter _logWriter;
        private ISystemInfoProvider _systemInfoProvider;

        public IChartImageService ChartImageService
            => _chartImageService ?? (_chartImageService = this.GetDependency<IChartImageService>());

        public IImageSizeService SizeService
            => _sizeService ?? (_sizeService = this.GetDependency<IImageSizeService>());

        public IFileStore FileStore => _fileStore ?? (_fileStore = this.GetDependency<IFileStore>());

        public FileLogWriter LogWriter
            => _logWriter ?? (_logWriter = new FileLogWriter(this.GetDependency<IFileLogger>(), GetType().Name));

        protected abstract ImageSize Size { get; }

        protected virtual bool AllowFixUp(T item) => true;

        public ISystemInfoProvider SystemInfoProvider
            => _systemInfoProvider ?? (_systemInfoProvider = this.GetDependency<ISystemInfoProvider>());

        protected override async Task ExecuteInternalAsync()
        {
            // Polls every 500 ms until the other run for this T clears the flag in its finally
            // block.
            while (_isRunning)
                await Task.Delay(500);

            _isRunning = true;
            try
            {
                await Run();
            }
            catch (Exception ex)
            {
                // Errors are logged rather than rethrown, so ExecuteAsync still completes
                // normally.
                LogWriter.WriteLine($"{ex}", true);
            }
            finally
            {
                _isRunning = false;
            }
        }

        private async Task Run()
        {
            var member = this.GetDependency<IMemberService>().CurrentMember;
            if (member == null)
                return;

            // Holds the version last fixed up; if it matches the current version, this member's
            // images are already done.
            var setting = GetOrCreateSetting(member, "fixed-up");
            if (setting.Value == SystemInfoProvider.Version)
                return;

            // Defaults to True when first created, which forces every image to be rebuilt on the
            // first run. A value that cannot be parsed leaves regen false.
            var regenSetting = GetOrCreateSetting(member, "regen", bool.TrueString);
            bool.TryParse(regenSetting.Value, out var regen);

            var retval = await FixUpImagesAsync(member, regen);
            // Any failure or cancellation leaves both settings untouched, so the next run tries
            // again.
            if (!retval)
                return;

            // Forced regeneration is cleared only after a fully successful pass.
            if (regen)
            {
                regenSetting.Value = bool.FalseString;
                UnitOfWork.Save<GlobalSetting, string>(regenSetting);
            }

            setting.Value = SystemInfoProvider.Version;
            UnitOfWork.Save<GlobalSetting, string>(setting);
            UnitOfWork.Commit();
        }

        private GlobalSetting GetOrCreateSetting(Member member, string name, string defaultValue = null)
        {
            // For example, T as Workout, name fixed-up and member id 42 give
            // workout-images-fixed-up-42.
            var id = $"{typeof(T).Name}-images-{name}-{member.Id}".ToLowerInvariant();
            // SingleOrDefault throws if more than one setting has this id.
            var retval = UnitOfWork.Query<GlobalSetting>()
                .SingleOrDefault(x => x.Id == id);

            if (retval != null)
                return retval;

            return UnitOfWork.Create<GlobalSetting>(
                x =>
                    {
                        x.Id = id;
                        x.Value = defaultValue;
                    });
        }

        private async Task<bool> FixUpImagesAsync(Member member, bool regen)
        {
            var sw = Stopwatch.StartNew();
            var retval = true;
            var items = GetItems(member);
            foreach (var item in items)
            {
                // Returning false here keeps Run from recording the version.
                if (IsCancellationRequested)
                    return false;

                if (!AllowFixUp(item))
                    continue;

                var fileId = GetFileId(item);
                try
                {
                    // The existence and dimension checks sit inside the try, so an error while
                    // checking the file also counts as a failure for this item.
                    if (regen || !FileStore.FileExists(fileId) || !IsCorrectDimensions(fileId))
                    {
                        // The job runs on the thread pool while this loop awaits its completion,
                        // then pauses 100 ms before the next item, so images are processed one at
                        // a time.
                        var job = new Job<T>(item, FixUpAsync, 0);
                        Task.Run(() => job.Start()).DoNotAwait();
                        await job;
                        await Task.Delay(100);
                    }
                }
                catch (Exception e)
                {
                    // One failed item does not stop the loop, but the run as a whole is reported
                    // as failed.
                    retval = false;
                    LogWriter.WriteLine($"{e}", true);
                }
            }

            sw.Stop();
            LogWriter.WriteLine($"{typeof(T).Name} images fixed up in {sw.Elapsed}");
            return retval;
        }

        private bool IsCorrectDimensions(IFileId fileId)
        {
            int width, height;
            try
            {
                var retval = SizeService.GetDimensions(fileId);
                (width, height) = (retval.Item1, retval.Item2);
            }
            catch (ArgumentException)
            {
                // A file whose dimensions cannot be read is treated as wrongly sized, so it gets
                // regenerated.
                return false;
            }

            // Both dimensions must exactly match the subclass's target size.
            return width == Size.ActualWidth && height == Size.ActualHeight;
        }

        protected abstract Task FixUpAsync(T item, CancellationToken cancellationToken);
        protected abstract IFileId GetFileId(T item);
        protected abstract T[] GetItems(Member member);
    }
}
