/*
 * Implements ITimeProvider on top of a supplied clock function, which is called again on every
 * read. UtcNow and DateTimeUtcNow shift the value to UTC, so 10:00 at +02:00 reads as 08:00.
 * DateTimeNow converts it to the machine's local time.
 */
using System;

namespace ElneTia.Interfaces.ImplementationUtil
{
	/// <seealso cref="ITimeProvider"/>
	public class TimeProvider : ITimeProvider
	{
		/// <summary>
		/// This function is called on every read; a null function makes the first read throw.
		/// </summary>
		private readonly Func<DateTimeOffset> _timeSource;

		public TimeProvider(Func<DateTimeOffset> timeSource)
		{
			_timeSource = timeSource;
		}

		/// <inheritdoc cref="Now"/>
		public DateTimeOffset Now => _timeSource();

		/// <inheritdoc cref="UtcNow"/>
		public DateTimeOffset UtcNow => Now.ToUniversalTime();

		/// <inheritdoc cref="DateTimeNow"/>
		public DateTime DateTimeNow => _timeSource().LocalDateTime;

		/// <inheritdoc cref="DateTimeUtcNow"/>
		public DateTime DateTimeUtcNow => _timeSource().UtcDateTime;
	}
}
