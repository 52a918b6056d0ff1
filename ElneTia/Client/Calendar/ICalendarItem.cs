/*
 * Describes an entry shown on the calendar, with its date and whether it covers a day or a week.
 */
using System;

namespace ElneTia.Client.Calendar
{
    public interface ICalendarItem : IDisposable
    {
        string ItemType { get; }
        DateTime Date { get; }
        bool IsFirstDayItemForDay { get; set; }
        bool IsToday { get; }

        bool IsDayItem { get; }
        bool IsWeekItem { get; }
    }
}
