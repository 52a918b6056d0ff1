/*
 * Builds a GUID from a random one whose last six bytes are overwritten with a timestamp, so GUIDs
 * made later carry larger trailing bytes.
 */
namespace ElneTia
{
	using System;

	public class CombGuid
	{
		public static Guid GenerateComb()
		{
			var dtBaseDate = new DateTime(1900, 1, 1);
			var dtNow = DateTime.UtcNow;
			var guidArray = Guid.NewGuid().ToByteArray();

			var daysArray = new TimeSpan(dtNow.Ticks - dtBaseDate.Ticks).Days;
			var msecsArray = dtNow.TimeOfDay.TotalMilliseconds / 3.333333;

			var daysBytes = BitConverter.GetBytes(daysArray);
			var msecsBytes = BitConverter.GetBytes((long)msecsArray);

			// On little-endian platforms, reversing puts the most significant byte first. The
			// copies then keep the low two bytes of the day count since 1900 and the low four
			// bytes of the time of day, counted in steps of 3.333333 ms.
			Array.Reverse(daysBytes);
			Array.Reverse(msecsBytes);

			Array.Copy(daysBytes, daysBytes.Length - 2, guidArray, guidArray.Length - 6, 2);
			Array.Copy(msecsBytes, msecsBytes.Length - 4, guidArray, guidArray.Length - 4, 4);

			return new Guid(guidArray);
		}
	}
}
