/*
 * Contract for anything that exposes a single read-only string title.
 */
namespace ElneTia.Client.Interfaces
{
    public interface ITitled
    {
        string Title { get; }
    }
}
