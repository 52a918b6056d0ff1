/*
 * Tracks the current log file id, lists complete logs and starts new ones.
 */
namespace ElneTia.Interfaces
{
	public interface ILogFileManager
	{
		string CurrentLogFileId { get; }
		LogFileInfo[] GetCompleteLogs();
		void StartNew(string partition = null);
	}
}
