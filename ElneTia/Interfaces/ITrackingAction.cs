/*
 * A tracked event: an event id and a value, both strings.
 */
namespace ElneTia.Interfaces
{
	public interface ITrackingAction
	{
		string EventId { get; }
		string Value { get; }
	}
}
