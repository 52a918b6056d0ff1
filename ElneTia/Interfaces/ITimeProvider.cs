using System;

namespace ElneTia.Interfaces
{
	/// <summary>
	/// Facade for exposing date and time information.
	/// </summary>
	public interface ITimeProvider
	{
		/// <summary>
		/// Local Date/Time with DateTimeOffset
		/// </summary>
		DateTimeOffset Now { get; }
		/// <summary>
		/// Universal Date/Time with DateTimeOffset
		/// </summary>
		DateTimeOffset UtcNow { get; }
		/// <summary>
		/// Local Date/Time with DateTime
		/// </summary>
		DateTime DateTimeNow { get; }
		/// <summary>
		/// Universal Date/Time with DateTime
		/// </summary>
		DateTime DateTimeUtcNow { get; }
	}
}
