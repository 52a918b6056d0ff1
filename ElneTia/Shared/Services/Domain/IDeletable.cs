/*
 * Marks an entity with a settable flag recording whether it is deleted.
 */
using ElneTia.Interfaces;

namespace ElneTia.Shared.Services.Domain
{
	public interface IDeletable
	{
		bool IsDeleted { get; set; }
	}
}
