/*
 * An IFileLogger that does nothing: every write is dropped, CurrentLogFileId is null, and
 * GetCompleteLogs always returns an empty array.
 */
using System.Collections.Generic;

namespace ElneTia.Interfaces
{
	public class DummyFileLogger : IFileLogger
	{
		public string CurrentLogFileId => null;

		public LogFileInfo[] GetCompleteLogs()
		{
			return new LogFileInfo[0];
		}

		public void StartNew(string partition = null)
		{
		}

		public void WriteLine(string message, string tag, bool? indexWithLogEntries = null)
		{
		}

		public void WriteLines(IEnumerable<string> lines, string tag, bool? indexWithLogEntries = null)
		{
		}
	}
}
