/*
 * Calendar item of type "month" that is neither a day nor a week item. It carries only its date
 * and flags, and Dispose does nothing.
 */
using System;

namespace ElneTia.Client.Calendar
{
	public class MonthCalendarItemViewModel : ICalendarItem
	{
		public string ItemType => "month";

		public bool IsDayItem => false;

		public bool IsWeekItem => false;

		public MonthCalendarItemViewModel(DateTime date)
		{
			Date = date;
		}

		public DateTime Date { get; set; }

		public bool IsFirstDayItemForDay { get; set; }

		public bool IsToday { get; set; }

		public void Dispose()
		{
		}
	}
}
