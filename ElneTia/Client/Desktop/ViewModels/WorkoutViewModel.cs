/*
 * Exposes a workout model to a desktop view as reactive properties and, whenever the model
 * changes, builds a power plot, scrubbing logic and a list of related workouts. Each displayed
 * value comes from a WhenAnyValue stream on Model and is cached in an ObservableAsPropertyHelper,
 * while most setters write straight back into Model so the change returns through that same
 * stream. OnModelChanged resets WorkoutFileExists, looks up the next scheduled date and reads the
 * workout file. Only when the file is valid does it create PlotViewModel, initialize Tracker and
 * the scrub logic against that plot, and fill Variants. The Load command is enabled only while a
 * model exists and its file was read as valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Desktop.Repositories;
using ElneTia.Client.Desktop.Services;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Plots;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Shared.Services;
using ElneTia.Shared.Services.Services;

namespace ElneTia.Client.Desktop.ViewModels
{
	public class WorkoutViewModel : ViewModel<WorkoutModel>
	{
		private readonly IWorkoutFileReaderFactory _workoutFileReaderFactory;
		private readonly RideModelCache _rideModelCache;
		private readonly IGetWorkoutVariantsByIdQuery _getWorkoutVariantsByIdQuery;
		private readonly IPlannedActivityRepository _plannedActivityRepository;

		/// <summary>
		/// Replaced only on a model change whose workout file reads as valid; an invalid file or a
		/// null model leaves the previous instance in place.
		/// </summary>
		private WorkoutDetailsScrubLogic _scrub;
		/// <summary>
		/// Reset to false at the start of every model change and set true only from the reader's
		/// IsValid, so it gates canLoad.
		/// </summary>
		private bool _workoutFileExists;
		private readonly ObservableAsPropertyHelper<string> _description;
		private readonly ObservableAsPropertyHelper<TimeSpan> _duration;
		private readonly ObservableAsPropertyHelper<string> _goals;
		private readonly ObservableAsPropertyHelper<bool> _hasInstructions;
		private readonly ObservableAsPropertyHelper<bool> _hasPrescribedValues;
		private readonly ObservableAsPropertyHelper<bool> _isCustom;
		private readonly ObservableAsPropertyHelper<string> _ifFormatted;
		private readonly ObservableAsPropertyHelper<bool> _isFavorite;
		private readonly ObservableAsPropertyHelper<bool> _isInProgress;
		private readonly ObservableAsPropertyHelper<bool> _isVideo;
		private readonly ObservableAsPropertyHelper<bool> _isRampTest;
		private readonly ObservableAsPropertyHelper<string> _name;
		private WorkoutNavigation _navigation;
		private PlotViewModel _plotViewModel;
		private readonly ObservableAsPropertyHelper<int> _rideCount;
		private readonly ObservableAsPropertyHelper<List<string>> _teams;
		private readonly ObservableAsPropertyHelper<bool> _isTeam;
		private readonly ObservableAsPropertyHelper<int> _tss;
		private readonly ObservableAsPropertyHelper<string> _videoPublisherName;
		private readonly ObservableAsPropertyHelper<string> _videoInstructionLink;
		private readonly ObservableAsPropertyHelper<List<string>> _zones;

		public TrackerViewModel Tracker { get; } = new TrackerViewModel();

		/// <summary>
		/// Starts empty so HasVariants is false before any model is shown; it is reassigned only at
		/// the end of a successful file read in OnModelChanged.
		/// </summary>
		public WorkoutModel[] Variants { get; private set; } = Array.Empty<WorkoutModel>();

		public WorkoutViewModel(IAccessor accessor, IWorkoutFileReaderFactory workoutFileReaderFactory, RideModelCache rideModelCache, IGetWorkoutVariantsByIdQuery getWorkoutVariantsByIdQuery, IActionTracker actionTracker, IUrlService urlService, IPlannedActivityRepository plannedActivityRepository) : base(accessor)
		{
			_workoutFileReaderFactory = workoutFileReaderFactory ?? throw new ArgumentNullException(nameof(workoutFileReaderFactory));
			_rideModelCache = rideModelCache;
			_getWorkoutVariantsByIdQuery = getWorkoutVariantsByIdQuery;
			_plannedActivityRepository = plannedActivityRepository ?? throw new ArgumentNullException(nameof(plannedActivityRepository));

			// Name, description and goals are HTML-decoded before display, so entities such as
			// &amp; show as plain characters.
			_description = this.WhenAnyValue(vm => vm.Model.Description).Select(WebUtility.HtmlDecode).ToProperty(this, vm => vm.Description).RegisterWith(this);
			_duration = this.WhenAnyValue(vm => vm.Model.Duration).ToProperty(this, vm => vm.Duration).RegisterWith(this);
			_goals = this.WhenAnyValue(vm => vm.Model.Goals).Select(WebUtility.HtmlDecode).ToProperty(this, vm => vm.Goals).RegisterWith(this);
			_hasInstructions = this.WhenAnyValue(vm => vm.Model.HasInstructions).ToProperty(this, vm => vm.HasInstructions).RegisterWith(this);
			_hasPrescribedValues = this.WhenAnyValue(vm => vm.Model.HasPrescribedValues).ToProperty(this, vm => vm.HasPrescribedValues).RegisterWith(this);
			_isCustom = this.WhenAnyValue(vm => vm.Model.IsCustom).ToProperty(this, vm => vm.IsCustom).RegisterWith(this);
			_ifFormatted = this.WhenAnyValue(vm => vm.Model.IntensityFactorFormatted).ToProperty(this, vm => vm.IfFormatted).RegisterWith(this);
			_isFavorite = this.WhenAnyValue(vm => vm.Model.IsFavorite).ToProperty(this, vm => vm.IsFavorite).RegisterWith(this);
			_isVideo = this.WhenAnyValue(vm => vm.Model.IsVideo).ToProperty(this, vm => vm.IsVideo).RegisterWith(this);
			_name = this.WhenAnyValue(vm => vm.Model.Name).Select(WebUtility.HtmlDecode).ToProperty(this, vm => vm.Name).RegisterWith(this);
			_rideCount = this.WhenAnyValue(vm => vm.Model.RideCount).ToProperty(this, vm => vm.RideCount).RegisterWith(this);
			_teams = this.WhenAnyValue(vm => vm.Model.TeamMemberWorkoutModels).Select(l => l.Select(m => m.TeamModel.Name).ToList()).ToProperty(this, vm => vm.Teams).RegisterWith(this);
			// The null-conditional Any treats a null list like an empty one, so IsTeam stays false
			// until Teams holds at least one name.
			_isTeam = this.WhenAnyValue(vm => vm.Teams, (l) => l?.Any() ?? false).ToProperty(this, vm => vm.IsTeam).RegisterWith(this);
			_tss = this.WhenAnyValue(vm => vm.Model.Tss).ToProperty(this, vm => vm.Tss).RegisterWith(this);
			// A missing publisher yields a null name instead of an exception.
			_videoPublisherName = this.WhenAnyValue(vm => vm.Model.VideoPublisher).Select(p => p?.Name).ToProperty(this, vm => vm.VideoPublisherName).RegisterWith(this);
			_videoInstructionLink = this.WhenAnyValue(vm => vm.Model.VideoInstructionLink).ToProperty(this, vm => vm.VideoInstructionLink).RegisterWith(this);
			_zones = this.WhenAnyValue(vm => vm.Model.Zones).ToProperty(this, vm => vm.Zones).RegisterWith(this);
			_isRampTest = this.WhenAnyValue(vm => vm.Model.Workout.IsRampTest).ToProperty(this, vm => vm.IsRampTest).RegisterWith(this);
			// Recomputed when either the ride cache's current ride or Model changes; true only
			// when both exist and the player's workout id equals this model's Id, e.g. a current
			// ride on workout 42 with model 42 gives true, with model 43 false.
			_isInProgress = this.WhenAnyValue(vm => vm._rideModelCache.Current, vm => vm.Model, (current, model) => current != null && model != null && current.Player.WorkoutId == model.Id).ToProperty(this, vm => vm.IsInProgress).RegisterWith(this);

			// Both flags must be true, so Load stays disabled while no model is set or the workout
			// file was not read as valid.
			var canLoad = this.WhenAnyValue(vm => vm.ModelExists, vm => vm.WorkoutFileExists, (x, y) => x && y);
			Load = DisablingCommand.CreateFromTask(_ => Navigation.LoadAsync(this), canLoad);
			Save = ReactiveCommand.CreateFromTask(DoSave);
			// Both ramp commands go through TrackRampVideoClick, so the played action is tracked
			// at most once per view model instance whichever command fires.
			RampVideoClickedCommand = ReactiveCommand.Create(() => TrackRampVideoClick(actionTracker));
			// Tracks before opening the video and completes synchronously through an already
			// finished task.
			RampTestInstructionsCommand = ReactiveCommand.CreateFromTask(_ =>
			{
				TrackRampVideoClick(actionTracker);
				urlService.OpenRampTestInstructionalVideo();
				return Task.FromResult(Unit.Default);
			});
		}

		public ReactiveCommand<Unit, Unit> RampTestInstructionsCommand { get; }

		public ReactiveCommand<Unit, Unit> Save { get; }

		/// <summary>
		/// The service is fetched from Accessor on each call, and the save runs synchronously
		/// before a completed task is returned to the command.
		/// </summary>
		private Task<Unit> DoSave()
		{
			var service = Accessor.Get<IMemberWorkoutModelService>();
			service.Save(Model.MemberWorkoutModel);
			return Task.FromResult(Unit.Default);
		}

		/// <summary>
		/// WorkoutNavigation decides how the other workout is shown in place of this one.
		/// </summary>
		public async void OpenOtherWorkout(WorkoutModel otherWorkout)
		{
			await Navigation.LoadOtherWorkout(this, otherWorkout);
		}

		public bool WorkoutFileExists { get => _workoutFileExists; set => this.RaiseAndSetIfChanged(ref _workoutFileExists, value); }

		/// <summary>
		/// Setters write into Model and the getter updates only after the stream emits; for
		/// Description, Goals and Name the getter returns the HTML-decoded text, so a value read
		/// back can differ from the one written.
		/// </summary>
		public string Description
		{
			get => _description.Value;
			set => Model.Description = value;
		}

		public TimeSpan Duration
		{
			get => _duration.Value;
			set => Model.Duration = value;
		}

		public string Goals
		{
			get => _goals.Value;
			set => Model.Goals = value;
		}

		/// <summary>
		/// Read from Model on each access; unlike the helper-backed properties, it raises no change
		/// notification of its own.
		/// </summary>
		public bool HasGoals => Model?.HasGoals ?? false;

		public bool HasInstructions
		{
			get => _hasInstructions.Value;
			set => Model.HasInstructions = value;
		}

		public bool HasPrescribedValues
		{
			get => _hasPrescribedValues.Value;
			set => Model.HasPrescribedValues = value;
		}

		public bool IsCustom
		{
			get => _isCustom.Value;
			set => Model.IsCustom = value;
		}

		public string IfFormatted => _ifFormatted.Value;

		public bool IsFavorite
		{
			get => _isFavorite.Value;
			set => Model.IsFavorite = value;
		}

		public bool IsInProgress => _isInProgress.Value;

		public bool IsVideo => _isVideo.Value;

		public bool IsRampTest => _isRampTest.Value;

		public ReactiveCommand<object, Unit> Load { get; }

		public string Name
		{
			get => _name.Value;
			set => Model.Name = value;
		}

		/// <summary>
		/// Resolved through GetDependency on first access and cached for later calls.
		/// </summary>
		public WorkoutNavigation Navigation => _navigation ?? (_navigation = GetDependency<WorkoutNavigation>());

		/// <summary>
		/// Assigned only in OnModelChanged after the plot is fully configured; the setter raises
		/// change notification so the view rebinds.
		/// </summary>
		public PlotViewModel PlotViewModel { get => _plotViewModel; private set => this.RaiseAndSetIfChanged(ref _plotViewModel, value); }

		public int RideCount => _rideCount.Value;

		public List<string> Teams => _teams.Value;

		public bool IsTeam => _isTeam.Value;

		public int Tss
		{
			get => _tss.Value;
			set => Model.Tss = value;
		}

		public string VideoPublisherName => _videoPublisherName.Value;

		public string VideoInstructionLink => _videoInstructionLink.Value;

		public List<string> Zones
		{
			get => _zones.Value;
			set => Model.Zones = value;
		}

		/// <summary>
		/// Evaluated on each access against the current Variants array.
		/// </summary>
		public bool HasVariants => Variants.Any();

		private DateTime? _scheduled;
		public DateTime? Scheduled { get => _scheduled; set => this.RaiseAndSetIfChanged(ref _scheduled, value); }

		public ReactiveCommand<Unit, Unit> RampVideoClickedCommand { get; }
		/// <summary>
		/// Never reset, so the tracked action fires once per instance even across model changes.
		/// </summary>
		private bool _rampVideoWasClicked;

		private void TrackRampVideoClick(IActionTracker actionTracker)
		{
			if (_rampVideoWasClicked)
			{
				return;
			}

			actionTracker.Track(new ElneTia.Shared.Services.TrackedActions.RampTestVideoPlayed());
			_rampVideoWasClicked = true;
		}
		protected override void OnModelChanged()
		{
			// Cleared first so that a null model, an invalid file or an exception all leave Load
			// disabled.
			WorkoutFileExists = false;

			if (Model == null)
			{
				return;
			}

			var today = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Unspecified);

			// The earliest returned instance by Date wins; when none is returned, Scheduled
			// becomes null.
			var nextScheduledWorkout = _plannedActivityRepository.GetInstancesOfScheduledWorkout(Member, Model.Id, today)
				.OrderBy(x => x.Date)
				.FirstOrDefault();

			Scheduled = nextScheduledWorkout?.Date;

			LogWriter.WriteLine($"OnModelChanged [AppFlow] - Viewing workout: {Model?.Name} ({Model.Id})");

			try
			{
				// An invalid reader returns before any plot state is touched, so PlotViewModel,
				// Tracker and Variants keep their previous values.
				var reader = _workoutFileReaderFactory.Read(Model.Workout);
				WorkoutFileExists = reader.IsValid;
				if (!WorkoutFileExists)
				{
					return;
				}

				// The member's FTP is passed for both arguments, and the power axis maximum is
				// derived from this policy.
				var policy = new FtpPolicy(Member.Ftp, Member.Ftp);
				// The time axis is fixed to 0 through TotalTicks with zoom and pan off, so the
				// whole workout is always visible; course points are converted from seconds and
				// FTP percent pairs.
				var plotViewModel = new PlotViewModel
				{
					TimeZoomAndPan = false,
					TimeMinimum = 0,
					TimeMaximum = reader.TotalTicks,
					TimeAbsoluteMinimum = 0,
					TimeAbsoluteMaximum = reader.TotalTicks,
					PowerMinimum = 0,
					PowerMaximum = policy.FtpAxisMaximum(),
					FtpFor = policy,
					FontSize = 9,
					FollowCurrentTicks = true,
					HighlightCompleted = false,
					CurrentPositionAnnotation = false,
					CourseData = reader.CourseData().Select(cd => new PlotCourseData(cd.Seconds, cd.FtpPercent)).ToArray(),
				};

				// The plot is initialized before it is published and handed to Tracker and the
				// scrub logic, so they receive a configured plot.
				plotViewModel.Initialize(false);
				PlotViewModel = plotViewModel;
				Tracker.Initialize(plotViewModel);
				_scrub = new WorkoutDetailsScrubLogic().RegisterWith(this);
				// FTP is passed as a function, so the scrub logic reads Member.Ftp when it needs
				// it rather than the value at this moment.
				_scrub.Initialize(PlotViewModel, () => Member.Ftp, Tracker, reader);
				var variants = _getWorkoutVariantsByIdQuery.GetVariantsInPresentationOrder(Model.Workout.Id);
				// Variant ids keep their presentation order but are mapped to models in the cache;
				// ids without a cached model are dropped, e.g. ids 5, 7, 9 with 7 missing yield
				// the models for 5 and 9.
				Variants = variants.Select(variant => Model.ModelCache.Data.FirstOrDefault(mc => mc.Id == variant.Id))
					.Where(m => m != null)
					.ToArray();
			}
			catch (Exception ex)
			{
				// The workout name is attached to the exception data before reporting, and the
				// flag is cleared again because the failure may occur after IsValid set it to
				// true.
				ex.Data["WorkoutName"] = Model.Name;
				ReportingService.LogAndReport("WorkoutViewModel.OnModelChanged", ex);
				WorkoutFileExists = false;
			}
		}
	}
}
