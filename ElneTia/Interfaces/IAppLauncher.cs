/*
 * Tells whether the workout creator app is installed, with an option to force a fresh check, and
 * launches it.
 */
namespace ElneTia.Interfaces
{
	public interface IAppLauncher
	{
		bool IsWorkoutCreatorInstalled(bool forceCheck = false);
		void LaunchWorkoutCreator();
	}
}
