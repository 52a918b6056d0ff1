/*
 * A log-file manager that also writes one line or many under a tag, with an optional flag for
 * indexing them with log entries.
 */
using System.Collections.Generic;

namespace ElneTia.Interfaces
{
	public interface IFileLogger : ILogFileManager
	{
		void WriteLine(string message, string tag, bool? indexWithLogEntries = null);
		void WriteLines(IEnumerable<string> lines, string tag, bool? indexWithLogEntries = null);
	}
}
