/*
 * Checks asynchronously for an app update, giving a flag, and restarts the app.
 */
using System.Threading.Tasks;

namespace ElneTia.Interfaces
{
	public interface IAppUpdateService
	{
		Task<bool> CheckForUpdates();
		void RestartApp();
	}
}
