/*
 * Binds a fixed tag to an IFileLogger so callers can write lines without repeating the tag.
 */
namespace ElneTia
{
	using System;
	using Interfaces;

	public class FileLogWriter
	{
		private readonly IFileLogger _logger;
		private readonly string _tag;

		public FileLogWriter(IFileLogger logger, string tag)
		{
			if (string.IsNullOrWhiteSpace(tag))
			{
				throw new ArgumentNullException(nameof(tag));
			}

			this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
			this._tag = tag;
		}

		/// <summary>
		/// Uses the type's simple name as the tag; a null type reaches the other constructor as a
		/// null tag and throws ArgumentNullException.
		/// </summary>
		public FileLogWriter(IFileLogger logger, Type type) : this(logger, type?.Name) { }

		public void WriteLine(string message, bool? indexWithLogEntries = null)
		{
			this._logger.WriteLine(message, this._tag, indexWithLogEntries);
		}
	}
}
