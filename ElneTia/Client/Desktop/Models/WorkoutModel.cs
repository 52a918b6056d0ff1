/*
 * Wraps a domain workout for UI binding by copying its fields into change-notifying properties.
 * The constructor calls Refresh once, and Refresh can be called again to re-copy from the same
 * Workout instance. Team member workouts and workout records are live filtered views over shared
 * caches, matched on this workout's Id, and the ride count follows the size of the record view.
 * Favorite status is read from and written to the member workout model, and Flush passes on to
 * that model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ElneTia.Client.Domain;
using ElneTia.Client.Extensions;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Models
{
    public class WorkoutModel : ReactiveObject, ICachedModel<WorkoutModel>, IWorkoutModel
    {
        /// <summary>
        /// Compared with the workout's owner in Refresh to decide IsCustom.
        /// </summary>
        private readonly int _memberId;
        private readonly IVideoPublishers _videoPublishers;
        private DateTime _created;
        private string _description;
        private TimeSpan _duration;
        private string _goals;
        private bool _hasInstructions;
        private bool _hasPrescribedValues;
        private double _intensityFactor;
        private string _intensityFactorFormatted;
        private bool _isCustom;
        private IFileId _image;
        private readonly ObservableAsPropertyHelper<bool> _isFavorite;
        private bool _isVideo;
        private bool _isRampTest;
        private string _name;
        private readonly ObservableAsPropertyHelper<int> _rideCount;
        private int _tss;
        private List<string> _zones;
        private IModelCache<WorkoutModel> _modelCache;
        private string _videoInstructionLink;
        private VideoPublisher _videoPublisher;
        private int _totalTicks;
        private DateTime _updated;

        public WorkoutModel(ElneTia.Client.Domain.Workout workout, int memberId, MemberWorkoutModel memberWorkoutModel, IModelCache<WorkoutModel> modelCache, IModelCache<TeamMemberWorkoutModel> teamMemberWorkoutModelCache, IModelCache<WorkoutRecordModel> workoutRecordModelCache,  IVideoPublishers videoPublishers)
        {
            // These two caches are used only to build the derived lists below, so they are checked
            // but not stored.
            if (teamMemberWorkoutModelCache == null) throw new ArgumentNullException(nameof(teamMemberWorkoutModelCache));
            if (workoutRecordModelCache == null) throw new ArgumentNullException(nameof(workoutRecordModelCache));

            MemberWorkoutModel = memberWorkoutModel ?? throw new ArgumentNullException(nameof(memberWorkoutModel));
            ModelCache = modelCache ?? throw new ArgumentNullException(nameof(modelCache));
            Workout = workout ?? throw new ArgumentNullException(nameof(workout));
            _videoPublishers = videoPublishers ?? throw new ArgumentNullException(nameof(videoPublishers));
            // The filters read Id, which comes from Workout, so Workout must be assigned above
            // before any items are evaluated.
            TeamMemberWorkoutModels = teamMemberWorkoutModelCache.Data
                .CreateDerivedCollection(m => m, m => m.WorkoutId == Id);
            WorkoutRecordModels = workoutRecordModelCache.Data
                .CreateDerivedCollection(m => m, m => m.WorkoutId == Id);

            // RideCount starts at 0 and then tracks the number of matching workout records,
            // updated on the main thread.
            this.WhenAnyValue(m => m.WorkoutRecordModels.Count)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, m => m.RideCount, out _rideCount, 0);

            _memberId = memberId;
            // IsFavorite mirrors the member workout model's flag and starts as false.
            memberWorkoutModel.WhenAnyValue(m => m.IsFavorite)
                .ToProperty(this, m => m.IsFavorite, out _isFavorite, false, false);

            // Runs last because Refresh reads _memberId and _videoPublishers, which are assigned
            // above.
            Refresh();
        }

        public ElneTia.Client.Domain.Workout Workout { get; }
        /// <summary>
        /// Falls back to 0 if Workout is null.
        /// </summary>
        public int Id => Workout?.Id ?? 0;
        public DateTime Created { get => _created; set => this.RaiseAndSetIfChanged(ref _created, value); }
        public string Description { get => _description; set => this.RaiseAndSetIfChanged(ref _description, value); }
        public TimeSpan Duration { get => _duration; set => this.RaiseAndSetIfChanged(ref _duration, value); }
        public string Goals { get => _goals; set => this.RaiseAndSetIfChanged(ref _goals, value); }
        /// <summary>
        /// Computed from Goals on each read, so whitespace-only goals count as none.
        /// </summary>
        public bool HasGoals => !string.IsNullOrWhiteSpace(Goals);
        public bool HasInstructions { get => _hasInstructions; set => this.RaiseAndSetIfChanged(ref _hasInstructions, value); }
        public bool HasPrescribedValues { get => _hasPrescribedValues; set => this.RaiseAndSetIfChanged(ref _hasPrescribedValues, value); }
        /// <summary>
        /// Setting the factor also refreshes its text form, rounded to two decimals and shown with
        /// two places in the current culture, so 0.876 becomes "0.88" and 0.7 becomes "0.70".
        /// </summary>
        public double IntensityFactor { get => _intensityFactor; set
        {
            this.RaiseAndSetIfChanged(ref _intensityFactor, value);
            IntensityFactorFormatted = Math.Round(_intensityFactor, 2).ToString("F2");
        } }
        public string IntensityFactorFormatted { get => _intensityFactorFormatted; private set => this.RaiseAndSetIfChanged(ref _intensityFactorFormatted, value); }
        public bool IsCustom { get => _isCustom; set => this.RaiseAndSetIfChanged(ref _isCustom, value); }
        public MemberWorkoutModel MemberWorkoutModel { get; }
        public IFileId Image { get => _image; set => this.RaiseAndSetIfChanged(ref _image, value); }
        /// <summary>
        /// The setter writes through to the member workout model, and the new value returns here
        /// through the IsFavorite subscription.
        /// </summary>
        public bool IsFavorite { get => _isFavorite.Value; set => this.MemberWorkoutModel.IsFavorite = value; }
        public bool IsVideo { get => _isVideo; set => this.RaiseAndSetIfChanged(ref _isVideo, value); }
        public bool IsRampTest { get => _isRampTest; set => this.RaiseAndSetIfChanged(ref _isRampTest, value); }
        public string Name { get => _name; set => this.RaiseAndSetIfChanged(ref _name, value); }
        public int RideCount => _rideCount.Value;
        public IReactiveDerivedList<TeamMemberWorkoutModel> TeamMemberWorkoutModels { get; }
        public IReactiveDerivedList<WorkoutRecordModel> WorkoutRecordModels { get; }
        public int Tss { get => _tss; set => this.RaiseAndSetIfChanged(ref _tss, value); }
        public List<string> Zones { get => _zones; set => this.RaiseAndSetIfChanged(ref _zones, value); }
        public IModelCache<WorkoutModel> ModelCache { get => _modelCache; set => this.RaiseAndSetIfChanged(ref _modelCache, value); }
        public string VideoInstructionLink { get => _videoInstructionLink; set => this.RaiseAndSetIfChanged(ref _videoInstructionLink, value); }
        public VideoPublisher VideoPublisher { get => _videoPublisher; set => this.RaiseAndSetIfChanged(ref _videoPublisher, value); }
        public int TotalTicks { get => _totalTicks; set => this.RaiseAndSetIfChanged(ref _totalTicks, value); }
        public DateTime Updated { get => _updated; set => this.RaiseAndSetIfChanged(ref _updated, value); }

        /// <summary>
        /// Passes through the cache's filtering stream unchanged.
        /// </summary>
        public IObservable<object> Filtering => ModelCache.Filtering;

        /// <summary>
        /// Only the member workout model is flushed, and no workout fields are written back.
        /// </summary>
        public void Flush()
        {
            MemberWorkoutModel.Flush();
        }

        public void Refresh()
        {
            Name = Workout.Name;
            Description = Workout.Description;
            // TotalTicks is taken as seconds here, so 3600 gives a one-hour duration.
            Duration = TimeSpan.FromSeconds(Workout.TotalTicks);
            Goals = Workout.Goals;
            HasInstructions = Workout.HasText;
            HasPrescribedValues = Workout.HasPrescribedValues;
            // The int cast drops any fractional part of the stress score, so 72.9 becomes 72.
            Tss = (int) Workout.Tss;
            IsVideo = Workout.HasVideo;
            // The publisher is resolved by id through the injected lookup.
            VideoPublisher = _videoPublishers.Get(Workout.VideoPublisherId);
            IntensityFactor = Workout.IntensityFactor;
            TotalTicks = Workout.TotalTicks;

            Image = Workout.GetImageFileId();
            Zones = Workout.GetZones();
            // True only when the workout belongs to the member this model was built for.
            IsCustom = Workout.MemberId == _memberId;
            Created = Workout.Created;
            Updated = Workout.Updated;
            IsRampTest = Workout.IsRampTest;
            // Depends on IsRampTest being set on the line above. When the link is null or empty
            // and the workout is a ramp test, a fixed fallback link is used. When the link is
            // empty and the workout is not a ramp test, the workout's own empty value is kept.
            VideoInstructionLink = string.IsNullOrEmpty(Workout.VideoInstructionLink) && IsRampTest ? "wWHgMzpvH7c" : Workout.VideoInstructionLink;
        }
    }
}
