/*
 * Picks the later or the earlier of two DateTime values; when they compare equal, both methods
 * return value2.
 */
namespace ElneTia
{
	using System;

	public static class DateTimeHelper
	{
		public static DateTime Max(DateTime value1, DateTime value2) => value1 > value2 ? value1 : value2;

		public static DateTime Min(DateTime value1, DateTime value2) => value1 < value2 ? value1 : value2;
	}
}
