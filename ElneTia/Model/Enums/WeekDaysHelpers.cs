/*
 * Converts a date to the WeekDays enum and finds the next date that falls on a given weekday,
 * counting days with Monday as index 0.
 */
using System;

namespace ElneTia.Model.Enums
{
	public static class WeekDaysHelpers
	{
		public static WeekDays ToWeekDay(this DateTime dateTime)
		{
			return dateTime.DayOfWeek switch
			{
				DayOfWeek.Monday => WeekDays.Monday,
				DayOfWeek.Tuesday => WeekDays.Tuesday,
				DayOfWeek.Wednesday => WeekDays.Wednesday,
				DayOfWeek.Thursday => WeekDays.Thursday,
				DayOfWeek.Friday => WeekDays.Friday,
				DayOfWeek.Saturday => WeekDays.Saturday,
				_ => WeekDays.Sunday
			};
		}

		public static DateTime NextInstanceOfSpecificWeekday(this DateTime dateTime, WeekDays weekday)
		{
			// DayOfWeek starts with Sunday as 0, so this shifts it to a Monday-based index in
			// which Sunday becomes 6.
			var dayOfWeek = (int) dateTime.DayOfWeek - 1 < 0 ?
				6 : ((int) dateTime.DayOfWeek) - 1;

			var currentTime = weekday switch
			{
				WeekDays.Monday => 0,
				WeekDays.Tuesday => 1,
				WeekDays.Wednesday => 2,
				WeekDays.Thursday => 3,
				WeekDays.Friday => 4,
				WeekDays.Saturday => 5,
				_ => 6,
			};

			var difference = currentTime - dayOfWeek;
			// A zero difference becomes 7, so asking for the date's own weekday returns the date a
			// week later. For example, a Wednesday (2) asked for Monday (0) gives -2, which
			// becomes 5 days ahead; the time of day is kept.
			difference = difference > 0 ? difference : difference + 7;
			return dateTime.AddDays(difference);
		}
	}
}
