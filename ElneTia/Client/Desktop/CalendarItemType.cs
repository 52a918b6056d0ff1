/*
 * Three value types wrap a DateTime as a day, week or month entry, each reporting its kind through
 * a fixed Type value. Each struct's equality operators compare only Date.
 */
namespace ElneTia.Client.Desktop
{
    public struct DayCalendarItem : ICalendarItem
    {
        public DayCalendarItem(System.DateTime date)
        {
            Date = date;
        }

        public System.DateTime Date { get; }
        public CalendarItemType Type => CalendarItemType.Day;

        /// <summary>
        /// Date is compared with its time of day, so two items for the same day at different times
        /// are unequal.
        /// </summary>
        public static bool operator ==(DayCalendarItem lhs, DayCalendarItem rhs) => lhs.Date == rhs.Date;
        public static bool operator !=(DayCalendarItem lhs, DayCalendarItem rhs) => !(lhs == rhs);
    }
    public struct WeekCalendarItem : ICalendarItem
    {
        public WeekCalendarItem(System.DateTime date)
        {
            Date = date;
            // The week number follows the current culture's calendar, week rule and first weekday,
            // so one date can get different numbers under different cultures.
            var dateInfo = System.Globalization.DateTimeFormatInfo.CurrentInfo;
            Number = dateInfo.Calendar.GetWeekOfYear(date, dateInfo.CalendarWeekRule, dateInfo.FirstDayOfWeek);
        }

        public System.DateTime Date { get; }
        public int Number { get; }
        public CalendarItemType Type => CalendarItemType.Week;

        /// <summary>
        /// Number is left out, so items with equal Date compare equal even when built under
        /// cultures that gave them different Numbers.
        /// </summary>
        public static bool operator ==(WeekCalendarItem lhs, WeekCalendarItem rhs) => lhs.Date == rhs.Date;
        public static bool operator !=(WeekCalendarItem lhs, WeekCalendarItem rhs) => !(lhs == rhs);
    }

    public struct MonthCalendarItem : ICalendarItem
    {
        public MonthCalendarItem(System.DateTime date)
        {
            Date = date;
        }

        public System.DateTime Date { get; }
        public CalendarItemType Type => CalendarItemType.Month;

        public static bool operator ==(MonthCalendarItem lhs, MonthCalendarItem rhs) => lhs.Date == rhs.Date;
        public static bool operator !=(MonthCalendarItem lhs, MonthCalendarItem rhs) => !(lhs == rhs);
    }
}
