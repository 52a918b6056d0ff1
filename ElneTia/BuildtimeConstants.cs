/*
 * Holds a commit string; if it still starts with '%', the placeholder was never substituted and
 * the static constructor sets it to 'not-set'.
 */
namespace ElneTia
{
	public static class BuildtimeConstants
	{
		public static readonly string CurrentGitCommit = "%currentGitCommit%";
		private static readonly string OriginalChannelName = "%originalChannelName%";

		static BuildtimeConstants()
		{
			if (CurrentGitCommit.StartsWith("%"))
			{
				CurrentGitCommit = "not-set";
			}
		}
	}
}
