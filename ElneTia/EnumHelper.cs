/*
 * Returns every declared value of enum T as an array; Enum.GetValues throws ArgumentException when
 * T is not an enum.
 */
namespace ElneTia
{
	using System;
	using System.Linq;

	public static class EnumHelper
	{
		public static T[] GetAll<T>() where T : struct => Enum.GetValues(typeof(T)).Cast<T>().ToArray();
	}
}
