/*
 * Holds Android permission names in two groups, a Bluetooth subset and all of them. Each property
 * builds a new array on every read, so callers may change theirs.
 */
namespace ElneTia.Interfaces
{
	public static class AndroidPermissions
	{
		public static string[] Bluetooth =>
			new []
			{
				"android.permission.BLUETOOTH",
				"android.permission.BLUETOOTH_ADMIN",
				"android.permission.ACCESS_COARSE_LOCATION"
			};

		public static string[] All =>
			new []
			{
				"android.permission.BATTERY_STATS",
				"android.permission.BLUETOOTH",
				"android.permission.BLUETOOTH_ADMIN",
				"android.permission.ACCESS_COARSE_LOCATION",
				"android.permission.WAKE_LOCK",
				"android.permission.INTERNET"
			};
	}
}
