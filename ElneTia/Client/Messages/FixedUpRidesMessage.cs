/*
 * An empty message type; only its delivery signals anything.
 */
namespace ElneTia.Client.Messages
{
	public class FixedUpRidesMessage
	{
	}
}
