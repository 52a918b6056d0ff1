/*
 * Describes one log file without allowing change: its file id, name, partition and optional type.
 */
using System;

namespace ElneTia.Interfaces
{
	public class LogFileInfo
	{
		public LogFileInfo(IFileId file, string name, string partition, string type = null)
		{
			// A null, empty or whitespace name and a null file are rejected; partition and type
			// may be null.
			if(string.IsNullOrWhiteSpace(name)) { throw new ArgumentNullException(nameof(name)); }

			File = file ?? throw new ArgumentNullException(nameof(file));
			Name = name;
			Partition = partition;
			Type = type;
		}

		public IFileId File { get; }

		public string Name { get; }

		public string Partition { get; }

		public string Type { get; }
	}
}
