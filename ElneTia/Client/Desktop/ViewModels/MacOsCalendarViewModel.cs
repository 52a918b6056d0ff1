/*
 * Builds the flat list of entries shown in the macOS calendar and publishes it as Items on the
 * main thread. A rebuild runs each time the combined cache-loading state changes and each time the
 * calendar signals a possible update. Each rebuild expands every day into item models, swaps
 * workout and ride id wrappers for objects from the two caches, and drops entries the caches
 * cannot resolve. IsLoading stays true until both caches report that they are loaded, and
 * SelectCommand passes a chosen entry to the navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ElneTia.Client.Calendar;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class MacOsCalendarViewModel : CalendarViewModel
    {
        /// <summary>
        /// A shared empty list that Items falls back to, so Items is never null.
        /// </summary>
        private static readonly IReadOnlyReactiveList<MacOsCalendarItemModel> DefaultItems =
            new ReactiveUI.ReactiveList<MacOsCalendarItemModel>();

        /// <summary>
        /// The two id wrappers are separate types so the subscriber can tell by type pattern which
        /// cache to query for an entry's content.
        /// </summary>
        private struct WorkoutId
        {
            public WorkoutId(int value)
            {
                Value = value;
            }

            public int Value { get; }
        }

        private struct WorkoutRecordId
        {
            public WorkoutRecordId(string value)
            {
                Value = value;
            }

            public string Value { get; }
        }

        private readonly Calendar _calendar;
        private readonly IIndexedModelCache<WorkoutModel, int> _workoutModelCache;
        private readonly IIndexedModelCache<WorkoutRecordModel, string> _workoutRecordModelCache;
        private readonly ObservableAsPropertyHelper<bool> _isLoading;
        private MacOsCalendarNavigation _navigation;
        private IReadOnlyReactiveList<MacOsCalendarItemModel> _items = DefaultItems;

        public MacOsCalendarViewModel(
            IAccessor accessor,
            ISynchronizationService synchronizationService,
            IUrlService urlService,
            IIndexedModelCache<WorkoutModel, int> workoutModelCache,
            IIndexedModelCache<WorkoutRecordModel, string> workoutRecordModelCache,
            Calendar calendar)
            : base(accessor, synchronizationService, urlService)
        {
            _workoutModelCache = workoutModelCache ?? throw new ArgumentNullException(nameof(workoutModelCache));
            _workoutRecordModelCache =
                workoutRecordModelCache ?? throw new ArgumentNullException(nameof(workoutRecordModelCache));
            _calendar = calendar ?? throw new ArgumentNullException(nameof(calendar));
            // True while either cache is still loading. CombineLatest emits only after both
            // IsLoaded streams have produced a value; for example, workouts loaded and rides not
            // loaded gives true.
            var cacheLoading = Observable.CombineLatest(workoutModelCache.IsLoaded, workoutRecordModelCache.IsLoaded,
                (workouts, rides) => !workouts || !rides);
            // The initial value of true makes IsLoading read as loading before the caches report
            // anything.
            _isLoading = cacheLoading
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.IsLoading, initialValue: true)
                .RegisterWith(this);
            _calendar.Initialize();

            // StartWith gives PossiblyUpdated a first value, so a build runs as soon as the caches
            // report instead of waiting for the first calendar update. Every emission rebuilds the
            // whole list.
            Observable
                .CombineLatest(cacheLoading, _calendar.PossiblyUpdated.StartWith(Unit.Default),
                    (loading, _) => !loading)
                .Select(GetModels)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(tuples =>
                {
                    // A null result from GetModels becomes null here, which the Items setter turns
                    // into the empty default.
                    // A sentinel: entries whose key misses in its cache get it and are dropped by
                    // the Where below.
                    object placeholder = new object();
                    var list = tuples == null
                        ? null
                        : new ReactiveUI.ReactiveList<MacOsCalendarItemModel>(tuples.Select(t =>
                            {
                                if (t.Content is WorkoutRecordId valueRecordId)
                                {
                                    // The models returned by GetModels are changed in place here:
                                    // the id wrapper in Content is replaced by the cached object,
                                    // or by the sentinel on a miss.
                                    t.Content = _workoutRecordModelCache.Get(valueRecordId.Value) ?? placeholder;
                                }

                                if (t.Content is WorkoutId valueId)
                                {
                                    t.Content = _workoutModelCache.Get(valueId.Value) ?? placeholder;
                                }

                                return t;
                            })
                            .Where(t => t.Content != placeholder)
                        );

                    Items = list;
                })
                .RegisterWith(this);

            // The command parameter is passed unchanged to Navigation.SelectAsync together with
            // this view model.
            SelectCommand = DisablingCommand.CreateFromTask(o => Navigation.SelectAsync(this, o));
        }

        public override bool IsLoading => _isLoading.Value;
        public ReactiveCommand<object, Unit> SelectCommand { get; }

        public DateTime Today => _calendar.Today;

        /// <summary>
        /// Returns null rather than an empty array while loading or when there is no Member, so
        /// Items falls back to the empty default. Only DayCalendarItem entries from GetDefaultItems
        /// are expanded.
        /// </summary>
        private MacOsCalendarItemModel[] GetModels(bool loaded)
        {
            if (!loaded || Member == null)
            {
                return null;
            }

            return _calendar.GetDefaultItems()
                .OfType<DayCalendarItem>()
                .SelectMany(ToModels)
                .ToArray();
        }

        /// <summary>
        /// Entries for a day come in this order: annotations, then rides that no planned activity
        /// claims, then planned activities. Example: one annotation, two rides with one claimed by
        /// an activity, and one activity give indexes 0, 1 and 2.
        /// </summary>
        private IEnumerable<MacOsCalendarItemModel> ToModels(DayCalendarItem item)
        {
            var data = _calendar.GetDay(item.Date);
            int annotationCount = 0;
            foreach (var annotation in data.Annotations)
            {
                yield return new MacOsCalendarItemModel(_calendar, item, annotationCount++, annotation);
            }

            int count = annotationCount;
            // A ride whose record id matches a planned activity's WorkoutRecordId is skipped here,
            // because it appears below with that activity.
            var plannedRideIds = data.Activities.Select(x => x.WorkoutRecordId).Exclude(null).ToList();

            foreach (var ride in data.Rides.Where(x => !plannedRideIds.Contains(x.WorkoutRecord.Id)))
            {
                yield return new MacOsCalendarItemModel(_calendar, item, count++,
                    new WorkoutRecordId(ride.WorkoutRecord.Id));
            }

            // Activities are sorted by RacePriority, highest first. Within the same priority,
            // activities with a WorkoutId come before those without, since true sorts above false
            // when descending.
            foreach (var activity in data.Activities.OrderByDescending(x => x.RacePriority)
                .ThenByDescending(x => x.WorkoutId.HasValue))
            {
                // A non-blank record id takes precedence over WorkoutId. An activity with neither
                // becomes its own content.
                if (!string.IsNullOrWhiteSpace(activity.WorkoutRecordId))
                {
                    yield return new MacOsCalendarItemModel(_calendar, item, count++,
                        new WorkoutRecordId(activity.WorkoutRecordId), activity);
                }
                else if (activity.WorkoutId.HasValue)
                {
                    yield return new MacOsCalendarItemModel(_calendar, item, count++,
                        new WorkoutId(activity.WorkoutId.Value),
                        activity);
                }
                else
                {
                    yield return new MacOsCalendarItemModel(_calendar, item, count++, activity, activity);
                }
            }

            // When a day has only annotations or nothing at all, this adds one entry that carries
            // the day item itself, so every day gets a non-annotation entry.
            if (count == annotationCount)
            {
                yield return new MacOsCalendarItemModel(_calendar, item, count++, item);
            }
        }

        public MacOsCalendarNavigation Navigation => _navigation ?? (_navigation = GetDependency<MacOsCalendarNavigation>());

        public IReadOnlyReactiveList<MacOsCalendarItemModel> Items
        {
            get => _items;
            // Null turns into DefaultItems here, so a null from GetModels clears the list.
            private set => this.RaiseAndSetIfChanged(ref _items, value ?? DefaultItems);
        }
    }
}
