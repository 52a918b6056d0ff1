/*
 * Represents one day cell of the calendar, turning the calendar's data for Item.Date into
 * duration, TSS, activity and annotation view models. OnItemChanged rebuilds all of them; it runs
 * when Item changes, once right after construction and each time the calendar's PossiblyUpdated
 * fires, on the main thread. Future days show prescribed values as the main figures, while past
 * days and today show actual values next to prescribed ones. Activities list planned entries
 * first, then recorded rides not already linked to a planned entry. Workout and record content
 * fills in later, once the matching model cache reports loaded.
 */
using ReactiveUI;
using ElneTia.Client.Calendar;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Model.Enums;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class DayCalendarItemViewModel : BaseViewModel
    {
        private readonly ElneTia.Interfaces.IAccessor _accessor;
        private readonly ElneTia.Client.Desktop.ViewModels.Calendar _calendar;
        private DayCalendarItem _item;
        private System.Nullable<System.TimeSpan> _prescribedDuration;
        private System.Nullable<System.TimeSpan> _duration;
        private System.Nullable<double> _prescribedTss;
        private System.Nullable<double> _tss;
        private ElneTia.Client.Desktop.Navigation.DayCalendarItemNavigation _navigation;
        private ElneTia.Client.Interfaces.IIndexedModelCache<ElneTia.Client.Desktop.Models.WorkoutModel, int> _workoutModelCache;
        private ElneTia.Client.Interfaces.IIndexedModelCache<ElneTia.Client.Desktop.Models.WorkoutRecordModel, string> _workoutRecordModelCache;
        /// <summary>
        /// Empty arrays rather than null, so bindings have something to enumerate before the first
        /// rebuild.
        /// </summary>
        private ElneTia.Client.Desktop.ViewModels.ActivityItemViewModel[] _activities = new ElneTia.Client.Desktop.ViewModels.ActivityItemViewModel[] {  };
        private ElneTia.Client.Desktop.ViewModels.AnnotationItemViewModel[] _annotations = new ElneTia.Client.Desktop.ViewModels.AnnotationItemViewModel[] {  };

        public DayCalendarItemViewModel(ElneTia.Interfaces.IAccessor accessor, ElneTia.Client.Desktop.ViewModels.Calendar calendar)
        {
            _accessor = accessor ?? throw new System.ArgumentNullException(nameof(accessor));
            _calendar = calendar ?? throw new System.ArgumentNullException(nameof(calendar));

            AddEventCommand = ReactiveUI.ReactiveCommand.CreateFromTask(cancellationToken => AddEvent());
            // SelectCommand is shared with every activity and annotation child, so selecting any
            // of them goes through Navigation.SelectAsync with this day.
            SelectCommand = DisablingCommand.CreateFromTask((System.Func<object, System.Threading.Tasks.Task>)(o => this.Navigation.SelectAsync(this, o)), null, 500);
            // CanStartPlan is a computed property; WhenAnyValue sees its changes only because
            // OnItemChanged raises its PropertyChanged explicitly.
            StartPlanCommand = ReactiveUI.ReactiveCommand.CreateFromTask(cancellationToken => this.Navigation.ShowPlansAsync((DayCalendarItemViewModel)this), ReactiveUI.WhenAnyMixin.WhenAnyValue(this, vm => vm.CanStartPlan));
            // Enabled only while IsToday, which is also computed and relies on OnItemChanged
            // raising its change notification.
            StartWorkoutCommand = DisablingCommand.CreateFromTask(_ => this.Navigation.StartWorkoutAsync((DayCalendarItemViewModel)this), ReactiveUI.WhenAnyMixin.WhenAnyValue(this, vm => vm.IsToday), 500);
            // StartWith runs one rebuild on subscription, then every PossiblyUpdated signal
            // rebuilds again; ObserveOn keeps the property updates on the UI thread.
            calendar.PossiblyUpdated.StartWith(Unit.Default).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => OnItemChanged());
        }

        public ICommand AddEventCommand { get; }

        public ICommand SelectCommand { get; }

        public ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> StartPlanCommand { get; }

        public ReactiveUI.ReactiveCommand<object, System.Reactive.Unit> StartWorkoutCommand { get; }

        /// <summary>
        /// For any date, exactly one of IsFuture, IsPast and IsToday is true.
        /// </summary>
        public bool IsFuture => this.Item.Date > _calendar.Today;

        public bool IsPast => this.Item.Date < _calendar.Today;

        public bool IsToday => this.Item.Date == _calendar.Today;

        public bool CanStartPlan
        {
            get
            {
                if (IsToday)
                {
                   // A plan can start only when the last plan item lies before today; no last plan
                   // item counts as DateTime.MinValue, which is always earlier. Example: a last
                   // plan item yesterday allows it, one dated today does not.
                   return (_calendar.DayOfLastPlanItem ?? DateTime.MinValue) < _calendar.Today;
                }

                return false;
            }
        }

        public DayCalendarItem Item
        {
            get => _item;
            set
            {
                // Only a different item raises the change and triggers a rebuild.
                if (_item != value)
                {
                    _item = value; this.RaisePropertyChanged();
                    OnItemChanged();
                }
            }
        }

        public ElneTia.Client.Desktop.ViewModels.ActivityItemViewModel[] Activities
        {
            get => _activities;
            private set => this.RaiseAndSetIfChanged(ref _activities, value);
        }

        public ElneTia.Client.Desktop.ViewModels.AnnotationItemViewModel[] Annotations
        {
            get => _annotations;
            private set => this.RaiseAndSetIfChanged(ref _annotations, value);
        }

        public System.Nullable<System.TimeSpan> PrescribedDuration
        {
            get => _prescribedDuration;
            private set => this.RaiseAndSetIfChanged(ref _prescribedDuration, value);
        }

        public System.Nullable<System.TimeSpan> Duration
        {
            get => _duration;
            private set => this.RaiseAndSetIfChanged(ref _duration, value);
        }

        public System.Nullable<double> PrescribedTss
        {
            get => _prescribedTss;
            private set => this.RaiseAndSetIfChanged(ref _prescribedTss, value);
        }

        public System.Nullable<double> Tss
        {
            get => _tss;
            private set => this.RaiseAndSetIfChanged(ref _tss, value);
        }

        public ElneTia.Client.Desktop.Navigation.DayCalendarItemNavigation Navigation => _navigation ?? (_navigation = _accessor.Get<ElneTia.Client.Desktop.Navigation.DayCalendarItemNavigation>());

        public ElneTia.Client.Interfaces.IIndexedModelCache<ElneTia.Client.Desktop.Models.WorkoutModel, int> WorkoutModelCache => _workoutModelCache ?? (_workoutModelCache = _accessor.Get<ElneTia.Client.Interfaces.IIndexedModelCache<ElneTia.Client.Desktop.Models.WorkoutModel, int>>());

        public ElneTia.Client.Interfaces.IIndexedModelCache<ElneTia.Client.Desktop.Models.WorkoutRecordModel, string> WorkoutRecordModelCache => _workoutRecordModelCache ?? (_workoutRecordModelCache = _accessor.Get<ElneTia.Client.Interfaces.IIndexedModelCache<ElneTia.Client.Desktop.Models.WorkoutRecordModel, string>>());

        private void OnItemChanged()
        {
            // The date-relative properties are computed, so their change notices must be raised by
            // hand on every rebuild.
            this.RaisePropertyChanged("IsFuture");
            this.RaisePropertyChanged("IsPast");
            this.RaisePropertyChanged("IsToday");
            this.RaisePropertyChanged("CanStartPlan");

            var day = _calendar.GetDay(Item.Date);

            // Future days have no actual data yet, so the prescribed figures move into Duration
            // and Tss and the prescribed slots are cleared; today and past days show actual next
            // to prescribed.
            if (_calendar.Today < Item.Date)
            {
                Duration = day.PrescribedDuration;
                PrescribedDuration = new Nullable<TimeSpan>();
                Tss = day.PrescribedTss;
                PrescribedTss = new Nullable<double>();
            }
            else
            {
                Duration = day.ActualDuration;
                PrescribedDuration = day.PrescribedDuration;
                Tss = day.ActualTss;
                PrescribedTss = day.PrescribedTss;
            }

            var plannedActivityItemViewModels = day.Activities.Select(x =>
            {
                var itemViewModel = CreateActivityItemViewModel();
                // An activity counts as skipped only on a past day, when it was not manually
                // completed and has no linked workout record.
                itemViewModel.IsSkipped = Item.Date < _calendar.Today && !x.IsManualComplete && string.IsNullOrWhiteSpace(x.WorkoutRecordId);
                // None yields null, which hides the priority; other values use the enum's general
                // name format.
                itemViewModel.RacePriority = x.RacePriority == RacePriority.None ? null : x.RacePriority.ToString("g");

                // Content is chosen in this order: a linked workout record, else a workout id,
                // else the planned data itself.
                if (!string.IsNullOrWhiteSpace(x.WorkoutRecordId))
                {
                    SetWorkoutRecordContent(itemViewModel, x.WorkoutRecordId);
                }
                else if (x.WorkoutId.HasValue)
                {
                    SetWorkoutContent(itemViewModel, x.WorkoutId.Value);
                }
                else
                {
                    SetPlannedContent(itemViewModel, x);
                }

                return itemViewModel;

            }).ToArray();

            // Record ids already covered by planned entries, used so the same ride is not listed
            // twice.
            var plannedRideIds = day.Activities.Where(x => !string.IsNullOrWhiteSpace(x.WorkoutRecordId)).Select(x => x.WorkoutRecordId).Distinct().ToArray();

            // Example: a day with a planned entry linked to record A and rides A and B yields the
            // planned entry for A followed by one extra entry for B.
            var rideActivityItemViewModels = day.Rides
                .Select(x => x.WorkoutRecord)
                .Where(x => !plannedRideIds.Contains(x.Id))
                .Select(x =>
                {
                    var itemViewModel = CreateActivityItemViewModel();
                    SetWorkoutRecordContent(itemViewModel, x.Id);
                    return itemViewModel;
                });

            // Planned entries come first; ToArray materialises the lazy ride query at this point.
            Activities = plannedActivityItemViewModels.Concat(rideActivityItemViewModels).ToArray();

            // Annotations share this day's SelectCommand, just as the activity items do.
            Annotations = day.Annotations
                .Select(x =>
                {
                    var vm = new AnnotationItemViewModel();
                    vm.SelectCommand = SelectCommand;
                    vm.SetModel(x);

                    return vm;
                }).ToArray();
        }

        private ActivityItemViewModel CreateActivityItemViewModel()
        {
            var itemViewModel = _accessor.Get<ActivityItemViewModel>();
            itemViewModel.SelectCommand = SelectCommand;
            return itemViewModel;
        }

        private void SetPlannedContent(ActivityItemViewModel itemViewModel, CalendarPlannedActivityData data)
        {
            var viewModel = _accessor.Get<PlannedActivityItemViewModel>();
            viewModel.SetModel(data);
            itemViewModel.Content = viewModel;
        }

        private void SetWorkoutContent(ActivityItemViewModel itemViewModel, int id)
        {
            var viewModel = _accessor.Get<WorkoutItemViewModel>();

            // The content object is attached at once and filled when the workout cache first
            // reports loaded; Take(1) ends the subscription after that single update on the main
            // thread.
            WorkoutModelCache.IsLoaded
                .Where(loaded => loaded == true)
                .Take(1)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => viewModel.SetModel(WorkoutModelCache.Get(id)));

            itemViewModel.Content = viewModel;
        }

        private void SetWorkoutRecordContent(ActivityItemViewModel itemViewModel, string id)
        {
            var viewModel = _accessor.Get<WorkoutRecordItemViewModel>();

            // Same pattern as SetWorkoutContent, using the workout record cache keyed by a string
            // id.
            WorkoutRecordModelCache.IsLoaded
                .Where(loaded => loaded == true)
                .Take(1)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => viewModel.SetModel(WorkoutRecordModelCache.Get(id)));

            itemViewModel.Content = viewModel;
        }

        private async Task AddEvent()
        {
            var model = new PromptModel()
            {
                Title = "Add Event to Calendar",
                Message = "Events are added on calendar-web.example.",
                GreenButtonText = "Add Event",
                GrayButtonText = "Cancel"
            };

            // Only the green answer opens the add-event page for the current member and this day;
            // any other result does nothing.
            var result = await this.Navigation.PromptAsync(this, model);

            if (result == PromptResult.Green)
            {
                _accessor.Get<IUrlService>()
                    .OpenCalendarAddEvent(_accessor.Get<IMemberService>().CurrentMember, Item.Date);
            }
        }

        public override void SetModel(object obj)
        {
            // The cast throws for any object that is not a DayCalendarItem; assigning through Item
            // makes a changed value trigger a rebuild.
            Item = (DayCalendarItem)obj;
        }
    }
}
