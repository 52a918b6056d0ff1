/*
 * Builds and refreshes a flat, ordered list of calendar rows for one member. Each row is a month
 * header, a week header, an annotation, a workout or a bare day. Initialize subscribes to the data
 * source's dirty signal. Each signal, plus one at the start, rebuilds the whole list on the main
 * thread. The rebuild disposes the old rows, prepares the data source and then the view-model
 * factory, and walks day by day from the data source's left bound to the final day. Each day's
 * view model is added to the current week so the week can total its days.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Utilities;
using ElneTia.Interfaces;

namespace ElneTia.Client.Calendar
{
    public class Calendar : IDisposable
    {
        private readonly ICalendarViewModelFactory _viewModelFactory;
        private readonly IWorkoutFileReaderFactory _workoutFileReaderFactory;
        private readonly ICalendarDataSource _dataSource;
        private IDisposable _dataIsDirtySubscription;

        public ObservableCollectionExtended<ICalendarItem> CalendarItems { get; } = new ObservableCollectionExtended<ICalendarItem>();

        public Calendar(ICalendarDataSource dataSource, ICalendarViewModelFactory viewModelFactory, IAccessor accessor,
            IWorkoutFileReaderFactory workoutFileReaderFactory)
        {
            _dataSource = dataSource ?? throw new ArgumentNullException(nameof(dataSource));
            _viewModelFactory = viewModelFactory ?? throw new ArgumentNullException(nameof(viewModelFactory));
            Accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));
            _workoutFileReaderFactory =
                workoutFileReaderFactory ?? throw new ArgumentNullException(nameof(workoutFileReaderFactory));
        }

        /// <summary>
        /// Finds the first row of today's date. For example, on a day with an annotation and a
        /// workout, this is the annotation, because SplitIntoCalendarItems puts annotations first
        /// and flags the first row.
        /// </summary>
        public ICalendarItem Today => CalendarItems.FirstOrDefault(x => x.IsFirstDayItemForDay && x.IsToday);

        private IAccessor Accessor { get; }
        
        public Domain.Member Member { get; private set; }

        public void Initialize(Domain.Member member)
        {
            Member = member;

            // Disposing the earlier subscription makes a second call replace it rather than add a
            // second rebuild trigger for another member.
            _dataIsDirtySubscription?.Dispose();

            // StartWith makes the first build happen at once. Throttle then merges bursts of dirty
            // signals into one rebuild after two quiet seconds, and ObserveOn keeps the collection
            // changes on the UI thread.
            _dataIsDirtySubscription = _dataSource.DataIsDirty
                .Select(_ => Unit.Default)
                .Throttle(TimeSpan.FromSeconds(2))
                .StartWith(Unit.Default)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => { RecreateCalendarItems(member); });
        }
        
        public void Dispose()
        {
            _dataIsDirtySubscription?.Dispose();
            _dataIsDirtySubscription = null;

            DisposeCalendarItems();
        }

        private void RecreateCalendarItems(Domain.Member member)
        {
            // The old rows are disposed before the new ones are built, so no disposed row is
            // reused.
            DisposeCalendarItems();
            CalendarItems.BatchReplace(() =>
            {
                _dataSource.Initialize(member, 6);
                // The factory is initialized after the data source, so the day, week and month
                // models below read data for this member.
                _viewModelFactory.Initialize(_dataSource);
                
                // The range ends at the later of the last planned activity and one month after
                // today. For example, with today as 10 March, a last activity on 20 April gives 20
                // April, and one on 30 March gives 10 April.
                var finalDay = _dataSource.DayOfLastPlannedActivity.HasValue && _dataSource.DayOfLastPlannedActivity.Value >= _dataSource.Today.AddMonths(1) ? _dataSource.DayOfLastPlannedActivity.Value : DateTime.SpecifyKind(_dataSource.Today.AddMonths(1), DateTimeKind.Unspecified);

                PopulateCalendarForDateRange(_dataSource.LeftBound, finalDay);
            });
        }

        private void PopulateCalendarForDateRange(DateTime firstDay, DateTime finalDay)
        {
            // The first day always gets a month header and a week header, even when it is not the
            // 1st or a Monday.
            var dayItem = _viewModelFactory.GetDayModel(firstDay);
            var weekItem = _viewModelFactory.GetWeekModel(firstDay);
            CalendarItems.Add(_viewModelFactory.GetMonthModel(firstDay));
            CalendarItems.Add(weekItem);
            
            foreach (var item in SplitIntoCalendarItems(dayItem))
            {
                CalendarItems.Add(item);
            }

            weekItem.AddDay(dayItem);

            foreach (var day in GetDayRange(firstDay.AddDays(1), finalDay))
            {
                if (day.Day == 1)
                {
                    CalendarItems.Add(_viewModelFactory.GetMonthModel(day));
                }

                // A new week starts on each Monday and also on 1 January, so a week never crosses
                // a year boundary. The finished week's summary is recalculated before it is
                // replaced.
                if (day.DayOfWeek == DayOfWeek.Monday || day.DayOfYear == 1)
                {
                    weekItem.RecalculateSummary();
                    weekItem = _viewModelFactory.GetWeekModel(day);
                    CalendarItems.Add(weekItem);
                }

                dayItem = _viewModelFactory.GetDayModel(day);

                foreach (var item in SplitIntoCalendarItems(dayItem))
                {
                    CalendarItems.Add(item);
                }

                weekItem.AddDay(dayItem);
            }

            // The last week never reaches a Monday inside the loop, so its summary is recalculated
            // here.
            weekItem.RecalculateSummary();
        }

        /// <summary>
        /// Orders one day's rows: annotations by ascending StyleIndex, then workouts. The day's own
        /// view model is added only when the day has no workouts, so a day always yields at least
        /// one row. The first row is flagged as the first item for the day.
        /// </summary>
        private List<ICalendarItem> SplitIntoCalendarItems(DayCalendarItemViewModel dayItem)
        {
            var items = new List<ICalendarItem>();
            foreach (var annotation in dayItem.Annotations.OrderBy(annotation => annotation.StyleIndex))
            {
                items.Add(annotation);
            }

            // Sort order: workouts with IsTRWorkout first, then those without a Ride, then those
            // in a planned activity group.
            var wVms = dayItem.Workouts.OrderByDescending(x => x.IsTRWorkout).ThenByDescending(x => x.Ride == null).ThenByDescending(x => x.PlannedActivityGroupId.HasValue);
            foreach (var item in wVms)
            {
                // Only an unridden workout today, with IsTRWorkout set and a non-outside Workout,
                // has its workout file read so it can show as today's workout.
                if (item.IsToday && item.Ride == null && item.IsTRWorkout && item.Workout != null && item.Workout.Type != Domain.Workout.OutsideWorkoutType)
                {
                    item.BecomeEligibleForDisplayAsTodaysWorkout(_workoutFileReaderFactory.Read(item.Workout));
                }

                items.Add(item);
            }

            if (!dayItem.Workouts.Any())
            {
                items.Add(dayItem);
            }
            var firstItem = items.FirstOrDefault();
            if (firstItem == null)
            {
                return items;
            }
            firstItem.MakeFirstItemForDay();
            return items;
        }

        private void DisposeCalendarItems()
        {
            foreach (var item in CalendarItems)
            {
                item.Dispose();
            }
        }

        private IEnumerable<DateTime> GetDayRange(DateTime firstDay, DateTime finalDay)
        {
            var current = firstDay;
            // The range includes finalDay and is empty when firstDay is later than finalDay.
            while (current <= finalDay)
            {
                yield return current;
                current = current.AddDays(1);
            }
        }
    }
}
