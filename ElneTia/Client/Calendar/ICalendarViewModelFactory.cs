using System;

namespace ElneTia.Client.Calendar
{
    /// <summary>
    /// Builds month, week and day calendar view models for a given date.
    /// </summary>
    public interface ICalendarViewModelFactory
    {
        MonthCalendarItemViewModel GetMonthModel(DateTime date);
        WeekCalendarItemViewModel GetWeekModel(DateTime date);
        DayCalendarItemViewModel GetDayModel(DateTime date);

        /// <summary>
        /// Provides it with a data source.
        /// Required before you can use GetXModel methods.
        /// </summary>
        void Initialize(ICalendarDataSource dataSource);
    }

}
