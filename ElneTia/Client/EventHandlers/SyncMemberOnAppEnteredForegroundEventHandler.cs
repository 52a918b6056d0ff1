/*
 * When the app returns to the foreground, resolves the member and synchronization services through
 * the accessor and syncs the current member, if there is one.
 */
namespace ElneTia.Client.EventHandlers
{
	using System;
	using ElneTia.Client.Interfaces;
	using ElneTia.Interfaces;

	public class SyncMemberOnAppEnteredForegroundEventHandler
	{
		private readonly IAccessor _accessor;

		public SyncMemberOnAppEnteredForegroundEventHandler(IAccessor accessor)
		{
			_accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));
		}

		public void OnAppEnteredForeground()
		{
			try
			{
				// The services are resolved at call time rather than in the constructor. Any
				// exception, including one from a failed resolve or from the sync, is logged and
				// not rethrown.
				var memberService = _accessor.Get<IMemberService>();
				var synchronizationService = _accessor.Get<ISynchronizationService>();

				var member = memberService.CurrentMember;
				if (member != null)
				{
					synchronizationService.SyncMember(member);
				}
			}
			catch (Exception e)
			{
				TrackingLastFileLogger.Log(e.ToString(), nameof(SyncMemberOnAppEnteredForegroundEventHandler), true);
			}
		}
	}
}
