/*
 * A tracker that ignores every action it is given.
 */
namespace ElneTia.Interfaces
{
	public class NullActionTracker : IActionTracker
	{
		public void Track(ITrackingAction trackingAction)
		{
		}
	}
}
