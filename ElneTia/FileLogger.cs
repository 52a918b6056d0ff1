/*
 * Appends tab-separated, timestamped lines to .log files in the 'log' container of an IFileStore,
 * and rolls over to a new file when the current one reaches MaxLogFileSize or a write throws.
 * Initialize must run before writing: it stores the system info provider, opens the first file and
 * registers the logger for TrackingLastFileLogger.Log. Each file is named from the current UTC
 * tick count plus an optional partition, and each new id is pushed to a one-item replay subject.
 * GetCompleteLogs lists the other log files, with each name parsed back into id and partition.
 */
namespace ElneTia
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Linq;
	using System.Reactive.Subjects;
	using System.Text;
	using Interfaces;
	using Interfaces.Attributes;

	[Preserve(AllMembers = true)]
	public class FileLogger : TrackingLastFileLogger, IFileLogger, ILogFileManager
	{
		const int MaxLogFileSize = 5000000; // 5Mbs
		const string Container = "log";
		const string Extension = ".log";
		/// <summary>
		/// Replays only the latest id, so a new subscriber gets the current log file id at once and
		/// later ones as files roll over.
		/// </summary>
		private readonly ReplaySubject<string> _currentLogFileIdSubject = new ReplaySubject<string>(1);
		private ISystemInfoProvider _systemInfoProvider;

		public FileLogger(IFileStore fileStore)
		{
			if (fileStore == null)
			{
				throw new ArgumentNullException(nameof(fileStore));
			}

			this.FileStore = fileStore;
		}

		private string CurrentPartition { get; set; }
		private IFileId FileId { get; set; }
		public IFileStore FileStore { get; set; }
		public string CurrentLogFileId { get; private set; }
		public IObservable<string> CurrentLogFileIdObservable => this._currentLogFileIdSubject;

		private void CheckForMaximumFileSize()
		{
			// Runs after every appended line; once the length reaches MaxLogFileSize, later lines
			// go to a new file under the same partition.
			if (this.FileStore.GetLength(this.FileId) < MaxLogFileSize)
			{
				return;
			}

			this.StartNew();
		}

		private static string GenerateLogFileId()
		{
			return DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Id '638000' with partition 'dev' gives '638000_dev.log'; a null or blank partition gives
		/// '638000.log'.
		/// </summary>
		private static string GenerateLogFileName(string logFileId,
			[SuppressMessage("ReSharper", "SuggestBaseTypeForParameter")]
			string partition)
		{
			var builder = new StringBuilder(logFileId);
			if (!string.IsNullOrWhiteSpace(partition))
			{
				builder.Append('_').Append(partition);
			}

			return builder.Append(Extension).ToString();
		}

		public LogFileInfo[] GetCompleteLogs()
		{
			// Needs the current FileId set by Initialize; the file being written is excluded by
			// name.
			return FileStore.GetFiles(Container)
				.Where(x => x.Name != FileId.Name && x.Name.EndsWith(Extension))
				.Select(x =>
				{
					var (logFileId, partition) = ParseName(x);
					return new LogFileInfo(x, logFileId, partition);
				})
				.ToArray();
		}

		static (string logFileId, string partition) ParseName(IFileId fileId)
		{
			// Removes '.log' and then splits at the first underscore: '638000_dev.log' gives
			// ('638000', 'dev') and '638000.log' gives ('638000', null).
			var name = fileId.Name.Replace(Extension, string.Empty);

			var partitionStart = name.IndexOf('_');
			var partition = partitionStart > -1 ? name.Substring(partitionStart + 1) : null;
			name = partitionStart > -1 ? name.Substring(0, partitionStart) : name;

			return (name, partition);
		}

		private void StartNew()
		{
			var oldFileId = FileId;
			var oldLogFileId = CurrentLogFileId;
			var logFileId = GenerateLogFileId();
			if (oldFileId != null)
			{
				// Make a note in the file that we're starting a new one
				WriteLinesInternal(new[] { $"Logging will continue in log file {logFileId}" }, "FileLogger", false,
					skipMaxFileSizeCheck: true);
			}

			try
			{
				this.CurrentLogFileId = logFileId;
				this._currentLogFileIdSubject.OnNext(this.CurrentLogFileId);
				this.FileId = new FileId(Container, GenerateLogFileName(this.CurrentLogFileId, this.CurrentPartition));
				this.WriteSystemInfo();
				if (oldFileId != null)
				{
					// Make a note in the file that we started a new one
					WriteLine($"Logging continued from log file {oldLogFileId}", "FileLogger", false);
				}
			}
			finally
			{
				// Closing in finally releases the old file even when setting up or writing to the
				// new file throws.
				if (oldFileId != null)
				{
					this.FileStore.Close(oldFileId);
				}
			}
		}
		
		public void Initialize(ISystemInfoProvider systemInfoProvider)
		{
			this._systemInfoProvider = systemInfoProvider;
			this.StartNew();
			// Registered only after the first file exists, so this logger is reachable through
			// static Log only once it has a file.
			SetLastInstance(this);
		}

		/// <summary>
		/// Starts a new log file that does not include the last log file data.
		/// Partition parameter allows you to decorate the filename of the resulting log file.
		/// ex: a custom partition of 'dev' would result in a filename of {timestamp}_dev.Ext.
		/// Can set the partition back to null to use the base file name for the log file.
		/// </summary>
		public void StartNew(string partition = null)
		{
			// The partition is kept and reused by later rollovers caused by the size limit or by
			// exceptions.
			CurrentPartition = partition;
			StartNew();
		}

		public void WriteLine(string line, string tag, bool? indexWithLogEntries = null) =>
			this.WriteLines(new[] { line }, tag: tag, indexWithLogEntries: indexWithLogEntries);

		public virtual void WriteLines(IEnumerable<string> lines, string tag, bool? indexWithLogEntries)
		{
			try
			{
				WriteLinesInternal(lines, tag, indexWithLogEntries);
			}
			catch (ObjectDisposedException)
			{
				// Do nothing, refusing to log issues due to hot devices flooding the log files
			}
			catch (Exception e)
			{
				// Any other failure rolls over, records the exception in the new file and retries
				// the lines once; an exception from the retry reaches the caller.
				this.StartNew();
				WriteLinesInternal(new[] { $"Started new log due to exception. {Environment.NewLine}{e}" },
					typeof(FileLogger).Name, true);
				WriteLinesInternal(lines, tag, indexWithLogEntries);
			}
		}

		private void WriteLinesInternal(IEnumerable<string> lines, string tag, bool? indexWithLogEntries,
			bool skipMaxFileSizeCheck = false)
		{
			var indexPrefix = LogLineIndexingPrefixes.ChoosePrefixWhenIndexing(indexWithLogEntries);
			// Every line of one call shares a single UTC timestamp in 12-hour form with AM/PM and
			// the invariant culture. Each line becomes the prefix followed by timestamp, tag and
			// text joined by tabs.
			var logDateTime = DateTime.UtcNow.ToString("MM/dd/yyyy hh:mm:ss.fff tt", CultureInfo.InvariantCulture);
			foreach (var line in lines)
			{
				var toWrite = indexPrefix + string.Join("\t", logDateTime, tag, line) + Environment.NewLine;
				this.FileStore.AppendAndLeaveStreamOpen(this.FileId, toWrite, true);
				if (!skipMaxFileSizeCheck)
				{
					this.CheckForMaximumFileSize();
				}
			}
		}

		private void WriteSystemInfo()
		{
			if (this._systemInfoProvider == null)
			{
				return;
			}

			var sb = new StringBuilder();
			// Attributes are sorted by key and written as one line of 'key:value, ' pairs.
			// Newlines and tabs in values become [nl] and [tab] so they cannot break the line or
			// its tab-separated fields.
			foreach (var attribute in this._systemInfoProvider.GetLogAttributes().OrderBy(x => x.Key))
			{
				sb.Append(attribute.Key).Append(':').Append(attribute.Value.Replace("\n", "[nl]").Replace("\t", "[tab]"))
					.Append(", ");
			}

			// Goes through WriteLine, so this header line is size-checked like any other line.
			this.WriteLine(sb.ToString(), typeof(FileLogger).Name);
		}
	}
}
