/*
 * Exposes one completed workout record, together with the workout it was based on, as
 * change-notifying properties for the desktop UI. Refresh copies values out of the record and
 * workout into those properties; the constructor calls it once, and callers call it again when the
 * record changes. IsFavorite is mirrored from the member workout model through an
 * ObservableAsPropertyHelper, while its setter writes back to that model. Team members' results
 * for the same workout come from a derived collection over a shared cache, and the outside-ride
 * map image is fetched on demand by RequestOutsideRideImage.
 */
using System;
using System.Reactive.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Domain;
using ElneTia.Client.Extensions;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Services;
using ElneTia.Client.WellKnown;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Services;

namespace ElneTia.Client.Desktop.Models
{
    public class WorkoutRecordModel : ReactiveObject, ICachedModel<WorkoutRecordModel>, IWorkoutModel
    {
        public WorkoutRecord WorkoutRecord { get; }
        public MemberWorkoutModel MemberWorkoutModel { get; }

        public const string DateTimeFormat = "MMM d, yyyy";
        private readonly IVideoPublishers _videoPublishers;
        private readonly IWorkoutFileReaderFactory _workoutFileReaderFactory;
        private readonly IWorkoutRecordFileService _workoutRecordFileService;

        private DateTime _dateTime;
        private TimeSpan? _duration;
        private int _originalFtp;
        private int _currentFtp;
        private bool _hasNotes;
        private bool _hasPrescribedValues;
        private IFileId _image;
        private IFileId _outsideImage;
        private double? _intensityFactor;
        private double? _prescribedIntensityFactor;
        private bool _isCustom;
        private bool _isDeleted;
        private bool _isVideo;
        private bool _hasInstructions;
        private double? _kj;
        private double? _prescribedKj;
        private IModelCache<WorkoutRecordModel> _modelCache;
        private string _name;
        private int? _normalizedPower;
        private string _notes;
        private string _powerSource;
        private double? _tss;
        private double? _prescribedTss;
        private double _wattPerKg;
        private VideoPublisher _videoPublisher;
        private bool _isOutside;
        private double? _averageSpeed;
        private double? _distance;
        /// <summary>
        /// Starting with a zero policy keeps FtpFor non-null before Refresh sets the two FTP
        /// values.
        /// </summary>
        private FtpPolicy _ftpFor = new FtpPolicy(0, 0);

        /// <summary>
        /// Setting this does not touch _isFavorite directly: the value goes to MemberWorkoutModel,
        /// and the WhenAnyValue subscription made in the constructor carries it back into the
        /// getter.
        /// </summary>
        public bool IsFavorite
        {
            get => _isFavorite.Value;
            set => MemberWorkoutModel.IsFavorite = value;
        }

        public DateTime DateTime
        {
            get => _dateTime;
            set => this.RaiseAndSetIfChanged(ref _dateTime, value);
        }

        public TimeSpan? Duration
        {
            get => _duration;
            set => this.RaiseAndSetIfChanged(ref _duration, value);
        }

        public IObservable<object> Filtering => ModelCache.Filtering;

        public FtpPolicy FtpFor => _ftpFor;

        /// <summary>
        /// The early return skips rebuilding FtpFor when the value is unchanged. On a real change,
        /// both the property and FtpFor raise notifications, and FtpFor is rebuilt from both
        /// current FTP fields.
        /// </summary>
        public int OriginalFtp
        {
            get => _originalFtp;
            private set
            {
                if (_originalFtp == value)
                    return;
                this.RaiseAndSetIfChanged(ref _originalFtp, value);
                this.RaiseAndSetIfChanged(ref _ftpFor, new FtpPolicy(_originalFtp, _currentFtp), nameof(FtpFor));
            }
        }

        /// <summary>
        /// Refresh sets OriginalFtp before CurrentFtp, so while both change, FtpFor briefly holds
        /// the new original with the old current (for example 250/240 before settling at 250/260)
        /// and raises FtpFor twice.
        /// </summary>
        public int CurrentFtp
        {
            get => _currentFtp;
            private set
            {
                if (_currentFtp == value)
                    return;
                this.RaiseAndSetIfChanged(ref _currentFtp, value);
                this.RaiseAndSetIfChanged(ref _ftpFor, new FtpPolicy(_originalFtp, _currentFtp), nameof(FtpFor));
            }
        }

        public bool HasNotes
        {
            get => _hasNotes;
            set => this.RaiseAndSetIfChanged(ref _hasNotes, value);
        }

        public bool HasPrescribedValues
        {
            get => _hasPrescribedValues;
            set => this.RaiseAndSetIfChanged(ref _hasPrescribedValues, value);
        }

        public string Id => WorkoutRecord.Id;

        public IFileId Image
        {
            get => _image;
            set => this.RaiseAndSetIfChanged(ref _image, value);
        }

        public IFileId OutsideImage
        {
            get => _outsideImage;
            set => this.RaiseAndSetIfChanged(ref _outsideImage, value);
        }

        public double? IntensityFactor
        {
            get => _intensityFactor;
            set => this.RaiseAndSetIfChanged(ref _intensityFactor, value);
        }

        public double? PrescribedIntensityFactor
        {
            get => _prescribedIntensityFactor;
            set => this.RaiseAndSetIfChanged(ref _prescribedIntensityFactor, value);
        }

        public bool IsCustom
        {
            get => _isCustom;
            set => this.RaiseAndSetIfChanged(ref _isCustom, value);
        }

        public bool IsDeleted
        {
            get => _isDeleted;
            set => this.RaiseAndSetIfChanged(ref _isDeleted, value);
        }

        /// <summary>
        /// Only Refresh assigns this, from the workout's HasVideo, and it stays false for outside
        /// rides.
        /// </summary>
        public bool IsVideo
        {
            get => _isVideo;
            private set => this.RaiseAndSetIfChanged(ref _isVideo, value);
        }

        public bool HasInstructions
        {
            get => _hasInstructions;
            private set => this.RaiseAndSetIfChanged(ref _hasInstructions, value);
        }

        public double? Kj
        {
            get => _kj;
            set => this.RaiseAndSetIfChanged(ref _kj, value);
        }

        public double? PrescribedKj
        {
            get => _prescribedKj;
            set => this.RaiseAndSetIfChanged(ref _prescribedKj, value);
        }
            
        public IModelCache<WorkoutRecordModel> ModelCache
        {
            get => _modelCache;
            set => this.RaiseAndSetIfChanged(ref _modelCache, value);
        }
            
        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        public int? NormalizedPower
        {
            get => _normalizedPower;
            set => this.RaiseAndSetIfChanged(ref _normalizedPower, value);
        }

        /// <summary>
        /// HasNotes follows every assignment, so whitespace-only notes such as "  " leave HasNotes
        /// false.
        /// </summary>
        public string Notes
        {
            get => _notes;
            set
            {
                this.RaiseAndSetIfChanged(ref _notes, value);
                HasNotes = !string.IsNullOrWhiteSpace(value);
            }
        }

        public string PowerSource
        {
            get => _powerSource;
            set => this.RaiseAndSetIfChanged(ref _powerSource, value);
        }

        public IReactiveDerivedList<TeamMemberWorkoutModel> TeamMemberWorkoutModels { get; }

        public double? Tss
        {
            get => _tss;
            set => this.RaiseAndSetIfChanged(ref _tss, value);
        }

        public double? PrescribedTss
        {
            get => _prescribedTss;
            set => this.RaiseAndSetIfChanged(ref _prescribedTss, value);
        }

        public double WattPerKg
        {
            get => _wattPerKg;
            set => this.RaiseAndSetIfChanged(ref _wattPerKg, value);
        }

        /// <summary>
        /// Unlike the rest of the class, this reads Workout without a null check.
        /// </summary>
        string IWorkoutModel.VideoInstructionLink => Workout.VideoInstructionLink;

        public VideoPublisher VideoPublisher
        {
            get => _videoPublisher;
            set => this.RaiseAndSetIfChanged(ref _videoPublisher, value);
        }

        public Workout Workout { get; }
        /// <summary>
        /// Workout and memberWorkoutModel are not null-checked. A null Workout still works in
        /// Refresh for an outside ride that has its own name, because every Workout access there is
        /// guarded by !isOutside, the ?? on the outside name, or ?. operators.
        /// </summary>
        public WorkoutRecordModel(WorkoutRecord workoutRecord, Workout workout, MemberWorkoutModel memberWorkoutModel, 
            IModelCache<TeamMemberWorkoutModel> teamMemberWorkoutModelCache, IVideoPublishers videoPublishers, IWorkoutFileReaderFactory workoutFileReaderFactory, IWorkoutRecordFileService workoutRecordFileService)
        {
            if (teamMemberWorkoutModelCache == null)
                throw new ArgumentNullException(nameof(teamMemberWorkoutModelCache));

            Workout = workout;

            WorkoutRecord = workoutRecord ?? throw new ArgumentNullException(nameof(workoutRecord));
            MemberWorkoutModel = memberWorkoutModel;
            _videoPublishers = videoPublishers ?? throw new ArgumentNullException(nameof(videoPublishers));
            _workoutFileReaderFactory = workoutFileReaderFactory ?? throw new ArgumentNullException(nameof(workoutFileReaderFactory));
            _workoutRecordFileService = workoutRecordFileService ?? throw new ArgumentNullException(nameof(workoutRecordFileService));
           
            // The filter compares against workout?.Id, so with no workout the comparison with null
            // is always false and the list stays empty.
            TeamMemberWorkoutModels = teamMemberWorkoutModelCache.Data.CreateDerivedCollection(
                selector: m => m,
                filter: m => m.WorkoutId == workout?.Id);

            // Refresh runs after TeamMemberWorkoutModels is built and before the favorite binding,
            // which must assign the readonly _isFavorite helper here in the constructor.
            Refresh();

            //handles setting IsFavorite all ways for a workout
            this.WhenAnyValue(vm => vm.MemberWorkoutModel.IsFavorite)
                .ToProperty(this, m => m.IsFavorite, out _isFavorite);
        }

        public bool IsOutside
        {
            get => _isOutside;
            set => this.RaiseAndSetIfChanged(ref _isOutside, value);
        }

        public IReactiveList<IntervalModel> Intervals { get; } = new ReactiveList<IntervalModel>();

        public double? AverageSpeed
        {
            get => _averageSpeed;
            set => this.RaiseAndSetIfChanged(ref _averageSpeed, value);
        }

        public double? Distance
        {
            get => _distance;
            set => this.RaiseAndSetIfChanged(ref _distance, value);
        }

        /// <summary>
        /// This is computed on every read and raises no change notification.
        /// </summary>
        public bool WorkoutFileIsValid => _workoutFileReaderFactory.IsWorkoutFileValid(WorkoutId);
        /// <summary>
        /// -1 marks a record that has no workout.
        /// </summary>
        public int WorkoutId => Workout?.Id ?? -1;

        //Cant use auto generated 
        private readonly ObservableAsPropertyHelper<bool> _isFavorite;

        public void Refresh()
        {
            var isOutside = WorkoutRecord.IsOutside;

            AverageSpeed = WorkoutRecord.OutsideSpeedAvg;
            DateTime = WorkoutRecord.DateTime;
            Distance = WorkoutRecord.Distance;
            Duration = WorkoutRecord.CalculateActualDuration();
            OriginalFtp = WorkoutRecord.OriginalFtp;
            CurrentFtp = WorkoutRecord.CurrentFtp;

            Image = WorkoutRecord.GetImageFileId();
            IntensityFactor = WorkoutRecord.IntensityFactor;
            // A record counts as custom only for indoor rides on a workout owned by the same
            // member who recorded it.
            IsCustom = !isOutside && (Workout.MemberId == WorkoutRecord.MemberId);
            IsDeleted = WorkoutRecord.IsDeleted;
            IsOutside = isOutside;
            IsVideo = !isOutside && Workout.HasVideo;
            HasInstructions = !isOutside && Workout.HasText;
            HasPrescribedValues = !isOutside && Workout.HasPrescribedValues;
            Kj = WorkoutRecord.Kj;
            // An outside ride's own name wins; otherwise the workout's name is used.
            Name = WorkoutRecord.OutsideWorkoutName ?? Workout.Name;
            NormalizedPower = WorkoutRecord.NormalizedPower;
            Notes = WorkoutRecord.Notes;
            PowerSource = WorkoutRecord.PowerSource;
            Tss = WorkoutRecord.Tss;
            // Outside rides never get a publisher, so the lookup is skipped for them.
            VideoPublisher = isOutside ? null : _videoPublishers.Get(Workout.VideoPublisherId);
            // Weights within 0.000001 of zero give 0 instead of dividing. Otherwise, for example,
            // 250 W average over 80 kg gives 3.125, and a missing average power counts as 0.
            WattPerKg = Math.Abs(WorkoutRecord.WeightKg) < 0.000001 ? 0D : (WorkoutRecord.AveragePower ?? 0D) / WorkoutRecord.WeightKg;
            // Without a workout the prescribed values fall back to 0 rather than null.
            PrescribedTss = Workout?.Tss ?? 0;
            PrescribedIntensityFactor = Workout?.IntensityFactor ?? 0;
            // This must stay after the two FTP assignments, because it reads FtpFor, which those
            // setters rebuild.
            PrescribedKj = Workout?.Kj(FtpFor.PrescribedValues()) ?? 0;

        }

        /// <summary>
        /// The download is started and not awaited, so callers get no completion signal.
        /// OutsideImage is set only when the task reports success; on failure, it keeps its
        /// previous value.
        /// </summary>
        public void RequestOutsideRideImage()
        {
            _workoutRecordFileService.DownloadOutsideRideImageAsync(WorkoutRecord, ImageSizes.MapStandardSize)
                .ContinueWith(success =>
                {
                    if (success.Result)
                        OutsideImage = WorkoutRecord.GetOutsideImageFileId(ImageSizes.MapStandardSize);
                });
        }
    }
}
