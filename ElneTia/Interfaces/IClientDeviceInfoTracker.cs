/*
 * Starts tracking client device information through one initialization call.
 */
namespace ElneTia.Interfaces
{
	public interface IClientDeviceInfoTracker
	{
		void InitializeAndTrackInfo();
	}
}
