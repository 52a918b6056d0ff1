using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ElneTia.Client.Calendar;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    /// <summary>
    /// The desktop calendar: month, week and day items over the client's calendar data source (Client/Calendar), which holds
    /// each day's data. A week starts on Monday and on 1 January, as in the client's calendar.
    /// </summary>
    public class Calendar
    {
        private readonly ICalendarDataSource _dataSource;
        private readonly IMemberService _memberService;

        public Calendar(ICalendarDataSource dataSource, IMemberService memberService)
        {
            _dataSource = dataSource ?? throw new ArgumentNullException(nameof(dataSource));
            _memberService = memberService ?? throw new ArgumentNullException(nameof(memberService));
            // As the client's calendar does: the source reloads once the changes go quiet, on the UI thread
            // and once for all the days.
            PossiblyUpdated = _dataSource.DataIsDirty.Throttle(TimeSpan.FromSeconds(2)).ObserveOn(RxApp.MainThreadScheduler)
                .Do(_ => Initialize()).Publish().RefCount();
        }

        public DateTime Today => _dataSource.Today;

        public DateTime? DayOfLastPlanItem => _dataSource.DayOfLastPlanItem;

        /// <summary>
        /// Signals that the data behind the days may have changed, once the source has read it again.
        /// </summary>
        public IObservable<Unit> PossiblyUpdated { get; }

        public void Initialize() => _dataSource.Initialize(_memberService.CurrentMember);

        public CalendarDayData GetDay(DateTime day) => _dataSource.GetDay(day);

        /// <summary>
        /// From the data source's left bound to the later of the last planned activity and one month
        /// past today; the first day always opens a month and a week.
        /// </summary>
        public IEnumerable<ICalendarItem> GetDefaultItems()
        {
            var firstDay = _dataSource.LeftBound;
            var lastDay = _dataSource.DayOfLastPlannedActivity.HasValue && _dataSource.DayOfLastPlannedActivity.Value >= Today.AddMonths(1)
                ? _dataSource.DayOfLastPlannedActivity.Value
                : DateTime.SpecifyKind(Today.AddMonths(1), DateTimeKind.Unspecified);

            if (firstDay.Day != 1)
                yield return new MonthCalendarItem(firstDay);
            if (!StartsWeek(firstDay))
                yield return new WeekCalendarItem(firstDay);
            foreach (var item in GetItems(firstDay, lastDay))
                yield return item;
        }

        /// <summary>
        /// The days from from to to, both included, in order, each month and week item before its
        /// first day.
        /// </summary>
        public IEnumerable<ICalendarItem> GetItems(DateTime from, DateTime to)
        {
            for (var day = from.Date; day <= to.Date; day = day.AddDays(1))
            {
                if (day.Day == 1)
                    yield return new MonthCalendarItem(day);
                if (StartsWeek(day))
                    yield return new WeekCalendarItem(day);
                yield return new DayCalendarItem(day);
            }
        }

        private static bool StartsWeek(DateTime day) => day.DayOfWeek == DayOfWeek.Monday || day.DayOfYear == 1;
    }
}
