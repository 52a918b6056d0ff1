/*
 * Describes a dated calendar entry and whether it stands for a month, week or day.
 */
using System;

namespace ElneTia.Client.Desktop {
    public interface ICalendarItem {
        DateTime Date { get; }
        CalendarItemType Type { get; }
    }

    public enum CalendarItemType {
        Month,
        Week,
        Day,
    }
}
