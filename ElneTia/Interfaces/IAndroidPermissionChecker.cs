/*
 * Checks whether named Android permissions are granted, and requests them.
 */
namespace ElneTia.Interfaces
{
	public interface IAndroidPermissionChecker
	{
		bool IsPermissionGranted(params string[] permissions);
		void RequestPermission(params string[] permissions);
	}
}
