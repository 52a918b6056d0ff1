/*
 * Reports any permissions as granted, even when none are given, and ignores requests.
 */
namespace ElneTia.Interfaces
{
	public class NullAndroidPermissionChecker : IAndroidPermissionChecker
	{
		public bool IsPermissionGranted(params string[] permissions) => true;

		public void RequestPermission(params string[] permissions)
		{
		}
	}
}
