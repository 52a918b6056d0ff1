/*
 * Collects shared numeric settings: the pounds-per-kilogram factor, display and fade durations,
 * device identification and connection timeouts, the low-battery percentage and the RSSI polling
 * interval.
 */
namespace ElneTia
{
	public class Constants
	{
		public static readonly double LbsPerKg = 2.20462262185;
		public static readonly int LastIntervalDisplayTimeInSeconds = 10;
		public static readonly int FadeAnimationTimeInMilliseconds = 300;
		/// <summary>
		/// This field and the Bluetooth connection timeout are not readonly, so a change made at
		/// runtime is seen by every reader.
		/// </summary>
		public static int DeviceLostTimeoutInSeconds = 15;
		public static int BluetoothDeviceConnectionTimeoutInSeconds = 60;
		public static readonly int TimeoutForProductIdentificationInSeconds = 10;
		public static readonly int TimeoutForLegacyAntProductIdentificationInSeconds = 80;
		public static readonly int TimeoutForUnsupportedDeviceIdentificationInSeconds = 0;
		public static readonly int LowBatteryWarningPercentThreshold = 25;
		public static readonly int RssiQueryIntervalInSeconds = 2;
	}
}
