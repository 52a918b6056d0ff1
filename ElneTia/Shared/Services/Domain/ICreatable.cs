/*
 * Marks an entity with a settable flag telling whether it is new.
 */
namespace ElneTia.Shared.Services.Domain
{
	public interface ICreatable
	{
		bool IsNew { get; set; }
	}
}
