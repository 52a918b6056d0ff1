using System;
using System.Reactive;
using ElneTia.Client.Domain;

namespace ElneTia.Client.Calendar
{
    /// <summary>
    /// Supplies calendar data per day and signals when cached data has to be fetched again.
    /// </summary>
    public interface ICalendarDataSource
    {
        /// <summary>
        /// Notifies when cached data is stale.
        /// </summary>
        IObservable<Unit> DataIsDirty { get; }

        /// <summary>
        /// Returns data for the day.
        /// </summary>
        /// <remarks>
        /// This will sometimes call down to time-restricted calendar data from an API.
        /// Use the [Left/Right]Dependant on ICalendarViewModel to control how strict the requested time window is.
        /// </remarks>
        CalendarDayData GetDay(DateTime day);

        /// <summary>
        /// Day of first ride.
        /// This will sometimes call down to time-restricted calendar data from an API.
        /// </summary>
        DateTime? DayOfFirstRide { get; }

        /// <summary>
        /// Day of last plan item.
        /// This will sometimes call down to time-restricted calendar data from an API.
        /// </summary>
        DateTime? DayOfLastPlanItem { get; }

        /// <summary>
        /// Day of last planned activity.
        /// This will sometimes call down to time-restricted calendar data from an API.
        /// </summary>
        DateTime? DayOfLastPlannedActivity { get; }

        /// <summary>
        /// Reference day for the calendar; items compare against it to decide IsToday.
        /// </summary>
        DateTime Today { get; }

        /// <summary>
        /// This is the furthest you can go without cached or api data.
        /// You can go past this date, but it will hang while fetching data.
        /// </summary>
        DateTime LeftBound { get; }

        /// <summary>
        /// Must be called before days are requested; monthsOfHistory sets how far back data is
        /// loaded, six months by default.
        /// </summary>
        void Initialize(Member member, int monthsOfHistory = 6);
    }
}
