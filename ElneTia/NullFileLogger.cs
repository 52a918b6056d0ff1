/*
 * Implements IFileLogger and ILogFileManager with no effect. Writes, Flush and StartNew discard
 * their input, GetCompleteLogs and ReadMostRecentCompleteLogLines return empty arrays, and
 * CurrentLogFileId is null, so code that needs a logger runs without touching files.
 */
namespace ElneTia
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using Interfaces;

	[SuppressMessage("ReSharper", "RedundantIfElseBlock")]
	public class NullFileLogger : IFileLogger, ILogFileManager
	{
		public string CurrentLogFileId => null;

		public void Flush()
		{
			// purposefully no-op
		}

		public LogFileInfo[] GetCompleteLogs() => Array.Empty<LogFileInfo>();

		public string[] ReadMostRecentCompleteLogLines() => Array.Empty<string>();

		public void StartNew(string partition = null)
		{
			// purposefully no-op
		}

		public void WriteLine(string message, string tag, bool? indexWithLogEntries = null)
		{
			// purposefully no-op
		}

		public void WriteLines(IEnumerable<string> lines, string tag, bool? indexWithLogEntries = null)
		{
			// purposefully no-op
		}
	}
}
