/*
 * Keeps the most recently registered IFileLogger in a static property so code without a logger
 * reference can still write; Log does nothing while none is registered.
 */
namespace ElneTia
{
	using Interfaces;

	public abstract class TrackingLastFileLogger
	{
		public static IFileLogger LastInstance { get; private set; }

		public static void Log(string line, string tag, bool? indexWithLogEntries = null)
		{
			LastInstance?.WriteLine(line, tag, indexWithLogEntries);
		}

		protected static void SetLastInstance(IFileLogger logger)
		{
			LastInstance = logger;
		}
	}
}
