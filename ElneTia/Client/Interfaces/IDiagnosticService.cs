/*
 * Starts memory and statistics logging and registers objects for memory tracking.
 */
namespace ElneTia.Client.Interfaces
{
    public interface IDiagnosticService
    {
        void AddMemoryRef(object @object);
        void StartMemoryLogging();
        void StartStatLogging();
    }
}
