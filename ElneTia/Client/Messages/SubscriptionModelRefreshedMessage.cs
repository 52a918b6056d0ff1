/*
 * Carries a refreshed subscription model together with the object that sent it, as read-only
 * fields.
 */
using ElneTia.Model;

namespace ElneTia.Client.Messages
{
	public class SubscriptionModelRefreshedMessage
	{
		public readonly object Sender;
		public readonly SubscriptionModel Model;

		public SubscriptionModelRefreshedMessage(object sender, SubscriptionModel model)
		{
			Sender = sender;
			Model = model;
		}
	}
}
