/*
 * Sets up tracking of client settings through one initialization call.
 */
namespace ElneTia.Interfaces
{
	public interface IClientSettingsTracker
	{
		void InitializeClientSettingsTracker();
	}
}
