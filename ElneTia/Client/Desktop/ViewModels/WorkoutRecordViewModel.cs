/*
 * Shows one recorded workout: the constructor turns each model value into a read-only reactive
 * property, then derives display strings from those properties. When a non-null model arrives,
 * OnModelChanged loads the ride data in the background and assigns Data on the main thread. A
 * changed Data builds the PlotViewModel. Each new Intervals list selects its first interval, which
 * zooms the plot once the plot exists. Commands pass delete, resume and ride to the navigation
 * object, save or reset notes through the model service, and open, download or resync the ride
 * through resolved services. Editing Notes writes to the model at once and sets IsNotesDirty,
 * which enables the save and cancel note commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ReactiveUI;
using Splat;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Desktop.Services;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Plots;
using ElneTia.Client.Extensions;
using ElneTia.Client.Services;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.TrackedActions;
using ElneTia.Shared.Services.Domain;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class WorkoutRecordViewModel : ViewModel<WorkoutRecordModel>, IWorkoutRecordViewModel
    {
        /// <summary>
        /// Backs the IsFavorite getter. Its setter writes to the model instead, so the new value
        /// reaches this helper only through the model's own change of IsFavorite.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _isFavorite;
        private bool _showNotes;
        /// <summary>
        /// Set to true only by NavigateToNotes. Nothing in this class sets it back to false.
        /// </summary>
        public bool ShowNotes
        {
            get { return _showNotes; }
            private set { this.RaiseAndSetIfChanged(ref _showNotes, value); }
        }

        public ReactiveCommand<Unit, bool> NavigateToNotes { get; }

        public WorkoutRecordViewModel(IAccessor accessor) : base(accessor)
        {
            // Each helper below follows a path on Model. WhenAnyValue emits again when Model is
            // replaced as well as when the leaf value changes, and ToProperty keeps the latest
            // value for the matching getter.
            _id = this
                .WhenAnyValue(vm => vm.Model.WorkoutRecord.Id)
                .ToProperty(this, vm => vm.Id)
                .RegisterWith(this);

            // Converted to local time here, so both DateTime and DateTimeFormatted show the user's
            // clock rather than the stored value.
            _dateTime = this
                .WhenAnyValue(vm => vm.Model.DateTime, d => d.ToLocalTime())
                .ToProperty(this, vm => vm.DateTime)
                .RegisterWith(this);
            _duration = this
                .WhenAnyValue(vm => vm.Model.Duration)
                .ToProperty(this, vm => vm.Duration)
                .RegisterWith(this);
            _hasPrescribedValues = this
                .WhenAnyValue(vm => vm.Model.HasPrescribedValues)
                .ToProperty(this, vm => vm.HasPrescribedValues)
                .RegisterWith(this);
            _ftp = this
                .WhenAnyValue(vm => vm.Model.FtpFor, ftpFor => ftpFor.ViewModelPropertyConsumedByXaml())
                .ToProperty(this, vm => vm.Ftp)
                .RegisterWith(this);
            _intensityFactor = this
                .WhenAnyValue(vm => vm.Model.IntensityFactor)
                .ToProperty(this, vm => vm.IntensityFactor)
                .RegisterWith(this);
            // Because of the delay, Intervals keeps its previous value (null at first) for at
            // least 250 ms after a model change. Readers such as the selection subscription below
            // must therefore handle null.
            _intervals = this
                .WhenAnyValue(vm => vm.Model.Intervals)
                // Delay the interval list creation to provide more time to navigate to StartSession to
                // create the initial chart. This is important because intervals are updated on BLE's
                // worker thread. If the chart is not loaded, the annotation thumbs use the main thread
                // to recreated them when navigating to StartSession. If the interval list is created on
                // the main thread before the chart is loaded, freezing can occur because of
                // communication to the spin down handler.
                .Delay(TimeSpan.FromMilliseconds(250))
                // Process the interval list on the main thread. If processed on a BLE device's worker
                // thread, all derived lists, etc., become owned by the BLE device's worker thread and
                // cause errors when communicating with the device because BLE requires that it own
                // communicated-with objects.
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.Intervals)
                .RegisterWith(this);
            _isCustom = this
                .WhenAnyValue(vm => vm.Model.IsCustom)
                .ToProperty(this, vm => vm.IsCustom)
                .RegisterWith(this);
            _isDeleted = this
                .WhenAnyValue(vm => vm.Model.IsDeleted)
                .ToProperty(this, vm => vm.IsDeleted)
                .RegisterWith(this);
            _isFavorite = this
                .WhenAnyValue(vm => vm.Model.IsFavorite)
                .ToProperty(this, vm => vm.IsFavorite)
                .RegisterWith(this);
            _isOutside = this
                .WhenAnyValue(vm => vm.Model.IsOutside)
                .ToProperty(this, vm => vm.IsOutside)
                .RegisterWith(this);
            _isVideo = this
                .WhenAnyValue(vm => vm.Model.IsVideo)
                .ToProperty(this, vm => vm.IsVideo)
                .RegisterWith(this);
            _kj = this
                .WhenAnyValue(vm => vm.Model.Kj)
                .ToProperty(this, vm => vm.Kj)
                .RegisterWith(this);
            _name = this
                .WhenAnyValue(vm => vm.Model.Name)
                .ToProperty(this, vm => vm.Name)
                .RegisterWith(this);
            _notes = this
                .WhenAnyValue(vm => vm.Model.Notes)
                .ToProperty(this, vm => vm.Notes)
                .RegisterWith(this);
            _normalizedPower = this
                .WhenAnyValue(vm => vm.Model.NormalizedPower)
                .ToProperty(this, vm => vm.NormalizedPower)
                .RegisterWith(this);
            _powerSource = this
                .WhenAnyValue(vm => vm.Model.PowerSource)
                .ToProperty(this, vm => vm.PowerSource)
                .RegisterWith(this);
            // The team names are rebuilt only when the TeamMemberWorkoutModels reference is
            // replaced. Items added to the same collection raise no change on this path.
            _teams = this
                .WhenAnyValue(vm => vm.Model.TeamMemberWorkoutModels, l => l.Select(m => m.TeamModel.Name).ToList())
                .ToProperty(this, vm => vm.Teams)
                .RegisterWith(this);
            // A missing TSS becomes 0, and the cast truncates rather than rounds. For example,
            // 87.9 is shown as 87.
            _tss = this
                .WhenAnyValue(vm => vm.Model.Tss, x => x ?? 0.0)
                .Select(x => (int)x)
                .ToProperty(this, vm => vm.Tss)
                .RegisterWith(this);
            // With no video publisher the name is null, not an empty string.
            _videoPublisherName = this
                .WhenAnyValue(vm => vm.Model.VideoPublisher).Select(p => p?.Name)
                .ToProperty(this, vm => vm.VideoPublisherName)
                .RegisterWith(this);
            _wattPerKg = this
                .WhenAnyValue(vm => vm.Model.WattPerKg)
                .ToProperty(this, vm => vm.WattPerKg)
                .RegisterWith(this);
            // The pattern gives the full weekday name, abbreviated month, day without a leading
            // zero, year, and a 12-hour clock with the AM/PM designator, in the current culture.
            _dateTimeFormatted = this
                .WhenAnyValue(vm => vm.DateTime, d => d.ToString("dddd, MMM d yyyy, h:mm tt"))
                .ToProperty(this, vm => vm.DateTimeFormatted)
                .RegisterWith(this);
            // The "h" specifier is the hours component of the TimeSpan, so whole days are dropped.
            // For example, 3909 seconds gives "1:05:09", and a null Duration formats as an empty
            // string.
            _durationFormatted = this
                .WhenAnyValue(vm => vm.Duration).Select(t => $"{t:h\\:mm\\:ss}")
                .ToProperty(this, vm => vm.DurationFormatted)
                .RegisterWith(this);
            _ftpFormatted = this
                .WhenAnyValue(vm => vm.Ftp).Select(p => p.ToString())
                .ToProperty(this, vm => vm.FtpFormatted)
                .RegisterWith(this);
            // Two decimals, so 0.856 shows as "0.86". A null value shows "---".
            _intensityFactorFormatted = this
                .WhenAnyValue(
                    vm => vm.IntensityFactor,
                    i => i.HasValue ? i.Value.ToString("F2") : "---")
                .ToProperty(this, vm => vm.IntensityFactorFormatted)
                .RegisterWith(this);
            // F0 rounds to whole kilojoules, so 512.6 shows as "513". A null value shows "---".
            _kjFormatted = this
                .WhenAnyValue(
                    vm => vm.Kj,
                    k => k.HasValue ? k.Value.ToString("F0") : "---")
                .ToProperty(this, vm => vm.KjFormatted)
                .RegisterWith(this);
            // A null int? formats as an empty string here, not "---" as IntensityFactor and Kj do.
            _normalizedPowerFormatted = this.WhenAnyValue(vm => vm.NormalizedPower).Select(p => p.ToString())
                .ToProperty(this, vm => vm.NormalizedPowerFormatted)
                .RegisterWith(this);
            _tssFormatted = this.WhenAnyValue(vm => vm.Tss).Select(p => p.ToString())
                .ToProperty(this, vm => vm.TssFormatted)
                .RegisterWith(this);
            // WattPerKg is not nullable, so it always shows two decimals, for example 3.456 as
            // "3.46".
            _wattPerKgFormatted = this
                .WhenAnyValue(vm => vm.WattPerKg, p => p.ToString("F2"))
                .ToProperty(this, vm => vm.WattPerKgFormatted)
                .RegisterWith(this);

            // Every new interval list resets the selection to its first item. A null or empty list
            // leaves the selection null.
            this.WhenAnyValue(vm => vm.Intervals)
                .Subscribe(_ => { SelectedInterval = Intervals?.FirstOrDefault(); });

            // Only a change of selection triggers this. A selection made before the plot exists is
            // applied only when SelectedInterval changes again.
            this.WhenAnyValue(vm => vm.SelectedInterval)
                .Subscribe(_ => UpdatePlotIntervalSelection());

            Delete = DisablingCommand.CreateFromTask(_ => Navigation.DeleteAsync(this));

            // Resume is enabled only after ride data has loaded, the ride is not complete, the
            // workout file is valid, and the workout is not a ramp test. While Data is still null,
            // Resume stays disabled.
            var whenSelectedReadyToRideWithValidFile =
                this.WhenAnyValue(vm => vm.Data, vm => vm.Model.WorkoutFileIsValid, vm => vm.Model.Workout.IsRampTest,
                    (data, workoutIsValid, isRampTest) => data != null &&
                                                          data.IsRideComplete() == false &&
                                                          workoutIsValid && !isRampTest);
            Resume = DisablingCommand.CreateFromTask(_ => Navigation.ResumeAsync(this), whenSelectedReadyToRideWithValidFile);

            // Resync is disabled for outside rides.
            Resync = ReactiveCommand.CreateFromTask(DoResync, this.WhenAnyValue(vm => vm.IsOutside).Select(x => !x));
            ViewOnline = ReactiveCommand.CreateFromTask(DoViewOnline);
            Download = ReactiveCommand.CreateFromTask(DoDownload);
            // Both note commands need a model and unsaved note edits. The Notes setter and
            // HandleNotes switch them by changing IsNotesDirty.
            var isNotesDirty = this.WhenAnyValue(vm => vm.Model, vm => vm.IsNotesDirty, (model, isDirty) => model != null && isDirty);
            CancelNotes = ReactiveCommand.CreateFromTask(_ => HandleNotes(false), isNotesDirty);
            SaveNotes = ReactiveCommand.CreateFromTask(_ => HandleNotes(true), isNotesDirty);
            Save = ReactiveCommand.CreateFromTask(DoSave);
            // Unlike Resume, Ride depends only on the workout file being valid, not on loaded
            // data.
            Ride = DisablingCommand.CreateFromTask(_ => Navigation.RideAsync(this), this.WhenAnyValue(vm => vm.Model.WorkoutFileIsValid));
            NavigateToNotes = ReactiveCommand.CreateFromTask(_ => NavigateToNotesAsync());
        }

        /// <summary>
        /// The setter writes straight to the model. The getter still reads the helper, which
        /// follows Model.IsFavorite.
        /// </summary>
        public bool IsFavorite { get { return _isFavorite.Value; } set { Model.IsFavorite = value; } }

        public ReactiveCommand<Unit, Unit> Save { get; }
        /// <summary>
        /// Saves the member workout model synchronously, resolved through Accessor, and returns an
        /// already completed task so it fits ReactiveCommand.CreateFromTask.
        /// </summary>
        private Task<Unit> DoSave()
        {

            Accessor.Get<IMemberWorkoutModelService>().Save(Model.MemberWorkoutModel);
            return Task.FromResult(Unit.Default);
        }

        /// <summary>
        /// Opens the ride file download for the current record. The result is always true.
        /// </summary>
        private Task<bool> DoDownload()
        {
            GetDependency<IUrlService>().OpenRideFileDownload(Model.WorkoutRecord);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Awaits a sync of the current record with the flag set to true. An exception from Sync
        /// escapes the command and surfaces through its ThrownExceptions.
        /// </summary>
        private async Task<bool> DoResync()
        {
            await GetDependency<IWorkoutRecordService>().Sync(Model.WorkoutRecord, true);
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Opens the ride online and then records a tracking action with the record id. The
        /// null-conditional call skips tracking when no tracker is returned.
        /// </summary>
        private Task<bool> DoViewOnline()
        {
            GetDependency<IUrlService>().OpenRide(Model.WorkoutRecord);
            GetDependency<IActionTracker>()?.Track(new ViewRideOnline(Model.WorkoutRecord.Id));
            return Task.FromResult(true);
        }

        /// <summary>
        /// The returned value is always true.
        /// </summary>
        private Task<bool> NavigateToNotesAsync()
        {
            // Set through the property so the bound view is notified.
            ShowNotes = true;
            return Task.FromResult(true);
        }

        public ReactiveCommand<Unit, bool> CancelNotes { get; }
        private readonly ObservableAsPropertyHelper<DateTime> _dateTime;
        public DateTime DateTime { get { return _dateTime.Value; } }
        private readonly ObservableAsPropertyHelper<string> _dateTimeFormatted;
        public string DateTimeFormatted { get { return _dateTimeFormatted.Value; } }
        private readonly ObservableAsPropertyHelper<TimeSpan?> _duration;
        public TimeSpan? Duration { get { return _duration.Value; } }
        private readonly ObservableAsPropertyHelper<string> _durationFormatted;
        public string DurationFormatted { get { return _durationFormatted.Value; } }
        public ReactiveCommand<object, Unit> Delete { get; }
        private readonly ObservableAsPropertyHelper<int> _ftp;
        public int Ftp { get { return _ftp.Value; } }
        private readonly ObservableAsPropertyHelper<string> _ftpFormatted;
        public string FtpFormatted { get { return _ftpFormatted.Value; } }
        private readonly ObservableAsPropertyHelper<bool> _hasPrescribedValues;
        public bool HasPrescribedValues { get { return _hasPrescribedValues.Value; } }
        private readonly ObservableAsPropertyHelper<double?> _intensityFactor;
        public double? IntensityFactor { get { return _intensityFactor.Value; } }
        private readonly ObservableAsPropertyHelper<string> _intensityFactorFormatted;
        public string IntensityFactorFormatted { get { return _intensityFactorFormatted.Value; } }

        private bool _isChartLoaded;
        private readonly ObservableAsPropertyHelper<IReactiveList<IntervalModel>> _intervals;
        public IReactiveList<IntervalModel> Intervals { get { return _intervals.Value; } }
        /// <summary>
        /// Becomes true once CreatePlotViewModel has published a plot. Nothing in this class sets
        /// it back to false.
        /// </summary>
        public bool IsChartLoaded
        {
            get { return _isChartLoaded; }
            private set { this.RaiseAndSetIfChanged(ref _isChartLoaded, value); }
        }
        private readonly ObservableAsPropertyHelper<bool> _isCustom;
        public bool IsCustom { get { return _isCustom.Value; } }
        private readonly ObservableAsPropertyHelper<bool> _isDeleted;
        public bool IsDeleted { get { return _isDeleted.Value; } }

        private bool _isNotesDirty;
        public bool IsNotesDirty
        {
            get { return _isNotesDirty; }
            private set { this.RaiseAndSetIfChanged(ref _isNotesDirty, value); }
        }

        private readonly ObservableAsPropertyHelper<bool> _isOutside;
        public bool IsOutside { get { return _isOutside.Value; } }
        private readonly ObservableAsPropertyHelper<bool> _isVideo;
        public bool IsVideo { get { return _isVideo.Value; } }
        private readonly ObservableAsPropertyHelper<double?> _kj;
        public double? Kj { get { return _kj.Value; } }
        private readonly ObservableAsPropertyHelper<string> _kjFormatted;
        public string KjFormatted { get { return _kjFormatted.Value; } }
        /// <summary>
        /// Resolved on first use and cached. If resolution returns null, it is tried again on the
        /// next access.
        /// </summary>
        public IWorkoutRecordModelService ModelService { get { return _modelService = _modelService ?? GetDependency<IWorkoutRecordModelService>(); } }
        public string Name { get { return _name.Value; } }
        /// <summary>
        /// Same lazy resolve-and-cache pattern as ModelService. Delete, Resume and Ride all go
        /// through this object.
        /// </summary>
        public WorkoutRecordNavigation<WorkoutRecordViewModel> Navigation { get { return _navigation = _navigation ?? GetDependency<WorkoutRecordNavigation<WorkoutRecordViewModel>>(); } }

        private IWorkoutRecordModelService _modelService;
        private readonly ObservableAsPropertyHelper<string> _name;

        private WorkoutRecordNavigation<WorkoutRecordViewModel> _navigation;

        private readonly ObservableAsPropertyHelper<string> _notes;

        public string Notes
        {
            get { return _notes.Value; }
            // The edit is written to the model at once. Dirty means the edited text differs, by
            // ordinal comparison, from the record's saved notes. For example, with "ok" saved,
            // typing "ok!" sets dirty, and typing back "ok" clears it, which disables Save and
            // Cancel again.
            set
            {
                if (string.Equals(Model.Notes, value, StringComparison.Ordinal)) return;
                Model.Notes = value;
                IsNotesDirty = !string.Equals(Model.WorkoutRecord.Notes, Model.Notes, StringComparison.Ordinal);
            }
        }

        private readonly ObservableAsPropertyHelper<int?> _normalizedPower;
        public int? NormalizedPower { get { return _normalizedPower.Value; } }
        private readonly ObservableAsPropertyHelper<string> _normalizedPowerFormatted;
        public string NormalizedPowerFormatted { get { return _normalizedPowerFormatted.Value; } }
        private readonly ObservableAsPropertyHelper<string> _powerSource;
        public string PowerSource { get { return _powerSource.Value; } }

        private PlotViewModel _plotViewModel;
        public PlotViewModel PlotViewModel
        {
            get { return _plotViewModel; }
            private set { this.RaiseAndSetIfChanged(ref _plotViewModel, value); }
        }
        public ReactiveCommand<Unit, bool> Download { get; }
        public ReactiveCommand<object, Unit> Resume { get; }
        public ReactiveCommand<object, Unit> Ride { get; }
        public ReactiveCommand<Unit, bool> Resync { get; }

        public ReactiveCommand<Unit, bool> ViewOnline { get; }
        private RideLoader _rideLoader;
        /// <summary>
        /// Lazily resolved and cached like ModelService.
        /// </summary>
        public RideLoader RideLoader { get { return _rideLoader = _rideLoader ?? GetDependency<RideLoader>(); } }


        public ReactiveCommand<Unit, bool> SaveNotes { get; }

        private IntervalModel _selectedInterval;
        /// <summary>
        /// Changed only by the Intervals subscription in the constructor, which picks the first
        /// interval of each new list.
        /// </summary>
        public IntervalModel SelectedInterval
        {
            get { return _selectedInterval; }
            private set { this.RaiseAndSetIfChanged(ref _selectedInterval, value); }
        }

        private readonly ObservableAsPropertyHelper<string> _id;
        public string Id { get { return _id.Value; } }
        private readonly ObservableAsPropertyHelper<List<String>> _teams;
        public List<String> Teams { get { return _teams.Value; } }

        private readonly ObservableAsPropertyHelper<int> _tss;
        public int Tss { get { return _tss.Value; } }
        private readonly ObservableAsPropertyHelper<string> _tssFormatted;
        public string TssFormatted { get { return _tssFormatted.Value; } }

        private readonly ObservableAsPropertyHelper<string> _videoPublisherName;
        public string VideoPublisherName { get { return _videoPublisherName.Value; } }

        // The history-list members of IWorkoutRecordViewModel that this screen shows in other forms,
        // read from its model and formatted as the list items format them.
        bool IWorkoutRecordViewModel.HasNotes => Model?.HasNotes ?? false;
        bool IWorkoutRecordViewModel.HasInstructions => Model?.HasInstructions ?? false;
        double? IWorkoutRecordViewModel.Distance => Model?.Distance;
        /// <summary>
        /// The converted distance is shown with one decimal, such as "40.3 km" for 40.26 in metric.
        /// If the conversion gives null, only the unit text remains.
        /// </summary>
        string IWorkoutRecordViewModel.DistanceFormatted => $"{Member.ConvertNullableDistance(Model?.Distance)?.ToString("F1")}{(Member.IsMetric ? " km" : " miles")}";
        double? IWorkoutRecordViewModel.AverageSpeed => Model?.AverageSpeed;
        string IWorkoutRecordViewModel.AverageSpeedFormatted => $"{Member.ConvertNullableSpeed(Model?.AverageSpeed)?.ToString("F1")}{(Member.IsMetric ? " kph" : " mph")}";
        double? IWorkoutRecordViewModel.Tss => Model?.Tss;
        double? IWorkoutRecordViewModel.PrescribedTss => Model?.PrescribedTss;
        double? IWorkoutRecordViewModel.PrescribedIntensityFactor => Model?.PrescribedIntensityFactor;
        /// <summary>
        /// Same two-decimal or "---" rule as IntensityFactorFormatted, read directly from the model
        /// without a reactive helper.
        /// </summary>
        string IWorkoutRecordViewModel.PrescribedIntensityFactorFormatted => Model?.PrescribedIntensityFactor?.ToString("F2") ?? "---";
        double? IWorkoutRecordViewModel.PrescribedKj => Model?.PrescribedKj;

        private readonly ObservableAsPropertyHelper<double> _wattPerKg;
        public double WattPerKg { get { return _wattPerKg.Value; } }
        private readonly ObservableAsPropertyHelper<string> _wattPerKgFormatted;
        public string WattPerKgFormatted { get { return _wattPerKgFormatted.Value; } }

        private IWorkoutRecordData _data;

        protected IWorkoutRecordData Data
        {
            get { return _data; }
            // The left operand reads the old _data before RaiseAndSetIfChanged stores and returns
            // the new value. So the comparison is old against new. The plot is rebuilt only when
            // Data changes to a different non-null object.
            private set
            {
                if (_data == this.RaiseAndSetIfChanged(ref _data, value) || value == null) return;

                CreatePlotViewModel(value);
            }
        }

        /// <summary>
        /// Without a workout interval, the plot spans the whole workout from 0 to TotalTicks. The
        /// time axis is fixed to that span with zoom and pan off. Power runs from 0 to an FTP-based
        /// maximum, course points become seconds/FTP-percent pairs, and the workout data is copied
        /// into a list.
        /// </summary>
        private void CreatePlotViewModel(IWorkoutRecordData data)
        {
            var workoutInterval = data.WorkoutInterval ?? new IntervalData { End = Model.Workout.TotalTicks };
            var plotViewModel = new PlotViewModel
            {
                TimeZoomAndPan = false,
                TimeMinimum = 0,
                TimeMaximum = workoutInterval.End,
                TimeAbsoluteMinimum = 0,
                TimeAbsoluteMaximum = workoutInterval.End,
                PowerMinimum = 0,
                PowerMaximum = Model.FtpFor.FtpAxisMaximum(),
                FtpFor = Model.FtpFor,
                FontSize = 9,
                FollowCurrentTicks = true,
                HighlightCompleted = false,
                CurrentPositionAnnotation = false,
                CourseData = data.CourseData.Select(cd => new PlotCourseData(cd.Seconds, cd.FtpPercent)).ToArray(),
                Data = data.WorkoutData.ToList(),
                ShowCadence = true,
            };
            // Initialize runs before the plot is published, so bindings to PlotViewModel never see
            // an uninitialized plot. IsChartLoaded is raised only after both steps.
            plotViewModel.Initialize();
            PlotViewModel = plotViewModel;
            IsChartLoaded = true;
        }

        /// <summary>
        /// Does nothing, but still returns true, when there are no unsaved edits. The dirty flag is
        /// cleared before the await, so both note commands disable while the service call runs.
        /// </summary>
        private async Task<bool> HandleNotes(bool save)
        {
            if (!IsNotesDirty) return true;

            IsNotesDirty = false;
            if (save)
            {
                await ModelService.SaveNotes(Model);
            }
            else
            {
                await ModelService.ResetNotes(Model);
            }

            return true;
        }

        /// <summary>
        /// Every non-null model starts its own load, registered with this view model. Nothing here
        /// cancels an earlier load, so whichever load completes last sets Data. Observing on the
        /// main thread keeps the Data setter and plot creation on the UI thread. A null model
        /// leaves the current Data as it is.
        /// </summary>
        protected override void OnModelChanged()
        {
            if (Model != null)
            {
                ModelService.LoadData(Model)
                    .ToObservable()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(d =>
                       {
                           Data = d;
                       }).RegisterWith(this);
            }
        }

        /// <summary>
        /// Needs both a plot and a selection. It zooms to the selected interval with an empty
        /// completion callback and then asks the plot to redraw.
        /// </summary>
        private void UpdatePlotIntervalSelection()
        {
            if (PlotViewModel == null || SelectedInterval == null) return;
            PlotViewModel.ZoomInterval(SelectedInterval.Data, () => { });
            PlotViewModel.PlotModel.InvalidatePlot(false);
        }
    }
}
