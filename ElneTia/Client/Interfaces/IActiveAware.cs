/*
 * Lets an object report, and be told, whether it is currently active.
 */
namespace ElneTia.Client.Interfaces
{
    public interface IActiveAware
    {
        bool IsActive { get; set; }
    }
}
