/*
 * Marks an entity that carries a settable synchronization state value.
 */
using ElneTia.Interfaces.Enum;

namespace ElneTia.Shared.Services.Domain
{
	public interface ISynchronizable
	{
		SynchronizationState SynchronizationState { get; set; }
	}
}
