/*
 * Checks the app data at a container file path and initializes it.
 */
namespace ElneTia.Interfaces
{
	public interface IAppDataInitializationService
	{
		void CheckAndInitialize(string containerFilePath);
	}
}
