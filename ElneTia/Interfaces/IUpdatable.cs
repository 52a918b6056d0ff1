/*
 * Marks an object with a settable last-updated time.
 */
using System;

namespace ElneTia.Interfaces
{
	public interface IUpdatable
	{
		DateTime Updated { get; set; }
	}
}
