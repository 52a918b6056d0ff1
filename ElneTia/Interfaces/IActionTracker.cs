/*
 * Receives tracking actions, each an event id with a value.
 */
namespace ElneTia.Interfaces
{
	public interface IActionTracker
	{
		void Track(ITrackingAction trackingAction);
	}
}
