/*
 * Shows a single training plan's details and its weeks. When the model changes, OnModelChanged
 * loads the plan details from the repository and the phase from the plan service, copies the
 * figures into notifying properties, and builds one PlanWeekViewModel per plan week. The navigate
 * commands of every workout in those weeks are merged into one subscription that looks the workout
 * up in the cache and asks the navigation service to open it. The two commands open the calendar
 * for the plan or navigate to the plan's workouts, and Dispose releases the week view models.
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
using ElneTia.Client.Desktop.Services;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Queries;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;
using ElneTia.Model;
using PlanModel = ElneTia.Client.Desktop.Models.PlanModel;
using PlanWeekModel = ElneTia.Client.Desktop.Models.PlanWeekModel;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class PlanViewModel : ViewModel<PlanModel>
    {
        private readonly ITextService _textService;
        private readonly IPlanService _planService;
        private readonly IPlanRepository _planRepository;

        private GetPlanDetailsQueryResult _queryResult;
        private IPlanNavigation _navigation;
        private string _abbreviatedName;
        private double _averageIntensityFactor;
        private string _description;
        private int _duration;
        private TimeSpan _timePerWeek;
        private string _name;
        private string _shortName;
        private int _totalTss;
        private double _tssPerWeek;
        private IEnumerable<PlanWeekViewModel> _weeks;
        private int _workouts;
        private double _workoutsPerWeek;
        /// <summary>
        /// Holds the merged workout-navigation subscription so that it can be disposed before a new
        /// one is built on the next model change.
        /// </summary>
        private IDisposable _navigateToWorkoutSubscription;
        private PlanPhaseHeaderViewModel _planPhaseHeaderViewModel;

        /// <summary>
        /// Construction time, used by OnModelChanged to hold the first display back until at least
        /// 250 ms have passed.
        /// </summary>
        private readonly DateTime _start = DateTime.UtcNow;

        public PlanViewModel(IAccessor accessor, ITextService textService, IPlanService planService, IPlanRepository planRepository) : base(accessor)
        {
            _textService = textService ?? throw new ArgumentNullException(nameof(textService));
            _planService = planService ?? throw new ArgumentNullException(nameof(planService));
            _planRepository = planRepository ?? throw new ArgumentNullException(nameof(planRepository));

            AddToCalendarCommand = DisablingCommand.CreateFromTask(_ => AddToCalendarAsync());
            ViewPlan = DisablingCommand.CreateFromTask(_ => ViewPlanAsync());

            PlanPhaseHeaderViewModel = accessor.Get<PlanPhaseHeaderViewModel>();
        }

        protected override void OnModelChanged()
        {
            // With no model there is nothing to load, so the earlier properties and Weeks stay as
            // they were.
            if (!ModelExists)
            {
                return;
            }

            // Fetch from database
            _queryResult = _planRepository.GetPlanDetailsById(Model.Plan.Id);
            PlanCategoryPhase phase = _planService.GetPhaseByPlanId(Model.Plan.Id);
            PlanPhaseHeaderViewModel.Model = new PlanCategoryDesktopDisplayModel(new PlanCategoryDisplayModel(phase, Model.Specialty));

            AverageIntensityFactor = _queryResult.AverageIntensityFactor;
            Description = FormatDescription(_queryResult.Description);
            Duration = _queryResult.PlanWeeks.Count();
            TimePerWeek = _queryResult.AverageTimePerWeek;
            Name = _queryResult.Name;
            ShortName = _queryResult.ShortName;
            // Math.Round uses its default round-to-even rule, so a total of 152.5 becomes 152 and
            // 153.5 becomes 154.
            TotalTss = (int)Math.Round(_queryResult.TotalTss);
            TssPerWeek = _queryResult.AverageTssPerWeek;
            Workouts = _queryResult.TotalWorkouts;
            WorkoutsPerWeek = _queryResult.AverageWorkoutsPerWeek;
            AbbreviatedName = _queryResult.AbbreviatedName;
            // Weeks are ordered by SortOrder rather than by query order. The array is built once,
            // so the subscription below and Weeks share the same instances.
            PlanWeekViewModel[] selectedWeeks = _queryResult.PlanWeeks.Select(week => new PlanWeekViewModel(Accessor){ Model = new PlanWeekModel(week) })
                                                            .OrderBy(week => week.SortOrder)
                                                            .ToArray();

            // Update 'navigate to workout' subscription, allowing the view to navigate to the relevant workout view for a plan
            _navigateToWorkoutSubscription?.Dispose();
            // Each workout's NavigateToWorkout emits its workout id, and merging them lets one
            // subscription serve all weeks. Each id is resolved to a cached WorkoutModel and
            // passed to NavigateToWorkoutAsync, which receives null when the lookup misses.
            _navigateToWorkoutSubscription = selectedWeeks.SelectMany(week => week.Workouts)
                                                          .Select(workout => workout.NavigateToWorkout)
                                                          .Merge()
                                                          .Select(GetWorkoutModel)
                                                          .Subscribe(id => Navigation.NavigateToWorkoutAsync(this, id))
                                                          .RegisterWith(this);

            // Slow the view down slightly
            // If we don't do this, the RTL transition will not be smooth since the view will load pretty much immediately.
            // This enforces a semi-natural delay.
            double gap = 250 - DateTime.UtcNow.Subtract(_start).TotalMilliseconds;
            // For example, if 100 ms have passed since construction, gap is 150 and the thread
            // blocks for 150 ms. After 300 ms gap is negative and there is no wait. Only time
            // since construction counts, so later model changes rarely wait.
            if (gap > 0)
            {
                Task.Delay((int)gap).Wait();
            }

            // Weeks is assigned last, after the delay, so the week list reaches the view only once
            // everything else is set.
            Weeks = selectedWeeks;
        }

        /// <summary>
        /// Returns null for null or empty text. Otherwise each "\n" becomes two newlines, so "a\nb"
        /// turns into a, a blank line, then b. The result is trimmed and HTML-decoded before
        /// StripHtml runs, so entity-encoded markup such as &amp;lt;b&amp;gt; reaches StripHtml as
        /// a real tag.
        /// </summary>
        private string FormatDescription(string description)
        {
            if (string.IsNullOrEmpty(description))
            {
                return null;
            }

            description = WebUtility.HtmlDecode(description.Replace("\n", Environment.NewLine + Environment.NewLine).Trim());

            return _textService.StripHtml(description);
        }

        public override void Dispose()
        {
            base.Dispose();

            // Weeks is null before the first load and after an earlier Dispose, so a repeated call
            // stops after the base call.
            if (Weeks == null)
            {
                return;
            }

            foreach (PlanWeekViewModel week in Weeks)
            {
                week.Dispose();
            }

            Weeks = null;

        }

        /// <summary>
        /// Resolved on first use and cached in _navigation, so later reads reuse the same instance.
        /// </summary>
        public IPlanNavigation Navigation => _navigation ?? (_navigation = GetDependency<IPlanNavigation>());

        #region Commands

        public ReactiveCommand<object, Unit> AddToCalendarCommand { get; }
        public ReactiveCommand<object, Unit> ViewPlan { get; }

        #endregion

        #region Public Properties

        public string AbbreviatedName
        {
            get => _abbreviatedName;
            set => this.RaiseAndSetIfChanged(ref _abbreviatedName, value);
        }

        public double AverageIntensityFactor
        {
            get => _averageIntensityFactor;
            set => this.RaiseAndSetIfChanged(ref _averageIntensityFactor, value);
        }

        public string Description
        {
            get => _description;
            set => this.RaiseAndSetIfChanged(ref _description, value);
        }

        public int Duration
        {
            get => _duration;
            set => this.RaiseAndSetIfChanged(ref _duration, value);
        }

        public TimeSpan TimePerWeek
        {
            get => _timePerWeek;
            set => this.RaiseAndSetIfChanged(ref _timePerWeek, value);
        }
        
        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        public string ShortName
        {
            get => _shortName;
            set => this.RaiseAndSetIfChanged(ref _shortName, value);
        }

        public int TotalTss
        {
            get => _totalTss;
            set => this.RaiseAndSetIfChanged(ref _totalTss, value);
        }

        public double TssPerWeek
        {
            get => _tssPerWeek;
            set => this.RaiseAndSetIfChanged(ref _tssPerWeek, value);
        }

        public IEnumerable<PlanWeekViewModel> Weeks
        {
            get => _weeks;
            set => this.RaiseAndSetIfChanged(ref _weeks, value);
        }

        public int Workouts
        {
            get => _workouts;
            set => this.RaiseAndSetIfChanged(ref _workouts, value);
        }

        public double WorkoutsPerWeek
        {
            get => _workoutsPerWeek;
            set => this.RaiseAndSetIfChanged(ref _workoutsPerWeek, value);
        }

        public PlanPhaseHeaderViewModel PlanPhaseHeaderViewModel
        {
            get => _planPhaseHeaderViewModel;
            set => this.RaiseAndSetIfChanged(ref _planPhaseHeaderViewModel, value);
        }

        #endregion

        #region Command Implementations

        private Task AddToCalendarAsync()
        {
            // The current Member and the plan id go to the URL service, and the returned task is
            // already complete.
            GetDependency<IUrlService>().OpenCalendarAddPlan(Member, Model.Plan.Id);
            return Task.FromResult(true);
        }

        private Task ViewPlanAsync()
        {
            return Navigation.NavigateToWorkoutsAsync(this);
        }

        #endregion

        private WorkoutModel GetWorkoutModel(int workoutId)
        {
            // Looks the id up in the cached workout list. A miss is logged and reported as an
            // error, and null is still returned to the navigation pipeline.
            WorkoutModel model = GetDependency<IModelCache<WorkoutModel>>().Data.FirstOrDefault(m => m.Id == workoutId);

            if (model == null)
            {
                ReportingService.LogAndReport(nameof(PlanViewModel) + "." + nameof(GetWorkoutModel),
                                              new InvalidOperationException($"Failed to load workout with id {workoutId}"),
                                              ReportSeverity.Error);
            }

            return model;
        }
    }
}
