/*
 * Sets an item's IsFirstDayItemForDay flag through an extension call.
 */
namespace ElneTia.Client.Calendar
{
	public static class ICalendarItemExtensions
	{
		public static void MakeFirstItemForDay(this ICalendarItem item)
		{
			item.IsFirstDayItemForDay = true;
		}
	}
}
