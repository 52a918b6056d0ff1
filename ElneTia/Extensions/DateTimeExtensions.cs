/*
 * Calendar arithmetic on DateTime: day and month comparisons, whole-year differences, week starts
 * and week numbers, truncation, ordinal suffixes and Unix-epoch conversion. Each method is a
 * standalone pure function of its arguments.
 */
using System;

namespace ElneTia.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Compares calendar days only, so any time on the day before value or earlier returns
        /// true, whatever the time of day.
        /// </summary>
        public static bool IsAPreviousDayOf (this DateTime dateTime, DateTime value)
        {
            return dateTime.Date <= value.AddDays(-1).Date;
        }

        /// <summary>
        /// Ignores the day of the month: the last day of one month and the first day of the next
        /// differ by 1.
        /// </summary>
        public static int MonthDifference(this DateTime lhs, DateTime rhs)
        {
            return (lhs.Month - rhs.Month) + 12 * (lhs.Year - rhs.Year);
        }

        /// <summary>
        /// The span from lhs to rhs is added to the first day of year 1, and the resulting year
        /// minus one counts whole years. A span of 1094 days lands in year 3, giving 2. lhs is
        /// expected not to be after rhs.
        /// </summary>
        public static int YearDifference(this DateTime lhs, DateTime rhs)
        {
            var minDate = new DateTime(1, 1, 1);
            var dateDiff = rhs - lhs;
            return (minDate + dateDiff).Year - 1;
        }

        /// <summary>
        /// For a Wednesday with a Monday start, diff is 2. For a Sunday, diff is -1, which becomes
        /// 6. The result is at midnight.
        /// </summary>
        public static DateTime StartOfWeek(this DateTime dt, DayOfWeek startOfWeek)
        {
            int diff = dt.DayOfWeek - startOfWeek;
            if (diff < 0)
            {
                diff += 7;
            }

            return dt.AddDays(-1 * diff).Date;
        }

        /// <summary>
        /// Despite the name, the result counts milliseconds since 1970, floored to a whole number.
        /// </summary>
        public static double ToUnixTimestamp(this DateTime value)
        {
            var start = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return Math.Floor((value.ToUniversalTime() - start).TotalMilliseconds);
        }

        /// <summary>
        /// Rounds down to a multiple of timeSpan counted from tick zero: 10:37:45 with 15 minutes
        /// gives 10:30:00. AddTicks keeps the original Kind.
        /// </summary>
        public static DateTime Truncate(this DateTime value, TimeSpan timeSpan)
        {
            if (TimeSpan.Zero == timeSpan) return value;
            return value.AddTicks(-(value.Ticks % timeSpan.Ticks));
        }

        public static DateTime ReturnEarlierDate(this DateTime first, DateTime second)
        {
            return first < second ? first : second;
        }

        public static DateTime ReturnLargerDate(this DateTime first, DateTime second)
        {
            return first > second ? first : second;
        }

        /// <summary>
        /// An offset of -1 gives the first of the previous month. The result has Kind Unspecified.
        /// </summary>
        public static DateTime FirstOfMonth(this DateTime date, int offset = 0)
        {
            return new DateTime(date.AddMonths(offset).Year, date.AddMonths(offset).Month, 1);
        }

        /// <summary>
        /// 11, 12 and 13 fall through to "th", while 21, 22 and 23 get "st", "nd" and "rd".
        /// </summary>
        public static string ToDateSuffix(this DateTime date)
        {
            if(date.Day % 10 == 1 && date.Day != 11)
            { 
                return "st";
            }
            else if (date.Day % 10 == 2 && date.Day != 12)
            {
                return "nd";
            }
            else if (date.Day % 10 == 3 && date.Day != 13)
            {
                return "rd";
            }
            else
            {
                return "th";
            }
        }

        public static DateTime TruncateToHour(this DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0, dateTime.Kind);
        }

        // http://stackoverflow.com/questions/11154673/get-the-correct-week-number-of-a-given-date
        public static int WeekOfYear(this DateTime dateTime, DayOfWeek firstDayOfWeek = DayOfWeek.Monday)
        {
            // If January 1 is a Thursday and weeks start on Monday, daysToAdd becomes 4 and the
            // first Monday is day 5. Days 1 to 4 are week 1, day 5 is week 2 and day 12 is week 3.
            dateTime = dateTime.Date;

            var firstDayInWeek = new DateTime(dateTime.Year, 1, 1);
            var daysToAdd = (int)firstDayOfWeek - (int)firstDayInWeek.DayOfWeek;
            daysToAdd = daysToAdd < 0 ? 7 + daysToAdd : daysToAdd;
            var firstFirstDayOfWeek = firstDayInWeek.AddDays(daysToAdd).DayOfYear;

            if (dateTime.DayOfYear < firstFirstDayOfWeek)
                return 1;

            if (dateTime.DayOfYear > firstFirstDayOfWeek)
            {
                return (firstFirstDayOfWeek == 1 ? 1 : 2) + ((dateTime.DayOfYear - firstFirstDayOfWeek) / 7);
            }
            else if (firstFirstDayOfWeek == 1) // dateTime.DayOfYear == firstFirstDayOfWeek
                return 1;
            else
                return 2;
        }

        /// <summary>
        /// Returns December 31 of the same year at midnight.
        /// </summary>
        public static DateTime LastDayOfYear(this DateTime dateTime)
        {
            return new DateTime(dateTime.Year + 1, 1, 1).AddDays(-1);
        }
    }
}
