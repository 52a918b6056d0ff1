/*
 * Keeps a compact view of a running ride in step with the ride model's player. Interval time,
 * total time, the latest workout data and the workout name are mirrored into properties, and the
 * two times also get formatted strings. Each workout data sample is also appended to a plot.
 * Whenever the model changes, the view subscribes to the new player's course stream and builds a
 * fresh PlotViewModel for every course that stream emits. The close and return commands are
 * enabled only while a model is set.
 */
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using System;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using System.Threading.Tasks;
using System.Reactive;
using ElneTia.Extensions;
using ElneTia.Client.Desktop.Extensions;
using ElneTia.Client.Extensions;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Plots;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class RideMinimizedViewModel : ViewModel<RideModel>
    {
        #region Constructor / Destructor

        public RideMinimizedViewModel(IAccessor accessor)
            : base(accessor)
        {
            var canClose = this
                .WhenAnyValue(vm => vm.Model)
                .Select(m => m != null);

            // Closing goes through navigation when the player has started; otherwise the ride
            // service closes the current player directly (see DoCloseRide).
            CloseRide = DisablingCommand.CreateFromTask(_ => DoCloseRide(), canClose);

            var canReturn = this
                .WhenAnyValue(vm => vm.Model)
                .Select(m => m != null);

            ReturnToRide = DisablingCommand.CreateFromTask(_ => DoReturnToRide(), canReturn);

            this.Bind(vm => vm.Model.Player.IntervalTimeUpdated,
                vm => vm.IntervalTimeRemaining,
                out _intervalTimeRemaining);

            // The player reports total time as a number that is read as seconds, so 90 becomes a
            // TimeSpan of 1:30.
            this.Bind(vm => vm.Model.Player.TotalTimeUpdated,
                ticks => TimeSpan.FromSeconds(ticks),
                vm => vm.TotalTime,
                out _totalTime);

            this.Bind(vm => vm.Model.Player.WorkoutDataUpdated,
                vm => vm.CurrentWorkoutData,
                out _currentWorkoutData);

            // The second argument is false in Video mode and true in every other mode. Samples
            // that arrive before the first course has built a plot are dropped by the null check,
            // but the plot picks them up from Player.WorkoutData when it is created.
            this.WhenAnyObservable(vm => vm.Model.Player.WorkoutDataUpdated)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(data => PlotViewModel?.AddNextData(data, !(Model.Mode == RideViewMode.Video)))
                .RegisterWith(this);

            // The formatted strings are recomputed each time the underlying TimeSpan changes, so
            // views bind to these rather than formatting themselves.
            this.WhenAnyValue(vm => vm.IntervalTimeRemaining,
                    t => t.ShortFormat())
                .ToProperty(this,
                    vm => vm.IntervalTimeRemainingFormatted,
                    out _intervalTimeRemainingFormatted)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.TotalTime,
                    t => t.LongFormat())
                .ToProperty(this,
                    vm => vm.TotalTimeFormatted,
                    out _totalTimeFormatted)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.Player.WorkoutName)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this,
                    vm => vm.WorkoutName,
                    out _workoutName)
                .RegisterWith(this);
        }

        #endregion Constructor / Destructor

        #region Events

        public ReactiveCommand<object, Unit> CloseRide { get; }

        public ReactiveCommand<object, Unit> ReturnToRide { get; }

        #endregion Events

        #region Properties

        /// <summary>
        /// The navigation dependency is resolved on first use and cached, so later commands reuse
        /// the same instance.
        /// </summary>
        public RideMinimizedNavigation Navigation => _navigation ?? (_navigation = GetDependency<RideMinimizedNavigation>());

        public TimeSpan IntervalTimeRemaining => _intervalTimeRemaining.Value;

        public string IntervalTimeRemainingFormatted => _intervalTimeRemainingFormatted.Value;

        public TimeSpan TotalTime => _totalTime.Value;

        public string TotalTimeFormatted => _totalTimeFormatted.Value;

        public string WorkoutName => _workoutName.Value;

        public IWorkoutData CurrentWorkoutData => _currentWorkoutData.Value;

        public PlotViewModel PlotViewModel
        {
            get => _plotViewModel;
            private set => this.RaiseAndSetIfChanged(ref _plotViewModel, value);
        }

        #endregion Properties

        #region Fields

        private RideMinimizedNavigation _navigation;
        private readonly LifetimeManager _modelSubscriptions = new LifetimeManager();
        private readonly ObservableAsPropertyHelper<TimeSpan> _intervalTimeRemaining;
        private readonly ObservableAsPropertyHelper<string> _intervalTimeRemainingFormatted;
        private readonly ObservableAsPropertyHelper<TimeSpan> _totalTime;
        private readonly ObservableAsPropertyHelper<string> _totalTimeFormatted;
        private readonly ObservableAsPropertyHelper<string> _workoutName;
        private readonly ObservableAsPropertyHelper<IWorkoutData> _currentWorkoutData;
        private PlotViewModel _plotViewModel;

        #endregion Fields

        #region Methods / Functions

        private async Task DoCloseRide()
        {
            if (Model.Player.IsStarted)
            {
                await Navigation.CloseRideAsync(this);
            }
            else
            {
                await GetDependency<IRideService>().CloseCurrentPlayer();
            }
        }

        private async Task DoReturnToRide()
        {
            // Auto start is enabled before navigating back, so the player may start on its own
            // once the full ride view is shown again.
            Model.Player.AllowAutoStart = true;
            await Navigation.ReturnToRideAsync(this);
        }

        protected override void OnModelChanged()
        {
            // Subscriptions made for the previous model are purged first, so the old player's
            // course stream can no longer replace PlotViewModel after the switch.
            _modelSubscriptions.Purge();

            base.OnModelChanged();

            // With no model, no course subscription is made and PlotViewModel keeps whatever plot
            // it last held.
            if (Model == null)
            {
                return;
            }

            _modelSubscriptions.Register(
                Model.Player.CurrentCourseObservable
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(
                        course =>
                        {
                            // The visible and absolute time limits are both 0 to
                            // course.TotalTicks, so the plot opens showing the whole course. The
                            // power axis top comes from the FTP setting. Data is seeded from the
                            // samples the player already has, or left null if there are none.
                            var plotViewModel = new PlotViewModel
                            {
                                TimeMinimum = 0,
                                TimeMaximum = course.TotalTicks,
                                TimeAbsoluteMinimum = 0,
                                TimeAbsoluteMaximum = course.TotalTicks,
                                PowerMinimum = 0,
                                PowerMaximum = Model.Player.FtpFor.FtpAxisMaximum(),
                                FtpFor = Model.Player.FtpFor,
                                FontSize = 9,
                                FollowCurrentTicks = true,
                                HighlightCompleted = false,
                                CurrentPositionAnnotation = true,
                                AllowChangingTime = true,
                                CourseData = course.CourseData.Select(cd => new PlotCourseData(cd.Seconds, cd.FtpPercent)).ToArray(),
                                Data = Model.Player.WorkoutData?.ToList()
                            };

                            // Initialize runs before the plot is published through PlotViewModel,
                            // so a bound view never sees an uninitialized plot.
                            plotViewModel.Initialize(false);

                            PlotViewModel = plotViewModel;
                        })
            );
        }

        /// <summary>
        /// Model subscriptions live in their own LifetimeManager rather than being registered with
        /// this view model, so they are purged here as well as on model change.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            _modelSubscriptions.Purge();
        }

        #endregion Methods / Functions
    }
}
