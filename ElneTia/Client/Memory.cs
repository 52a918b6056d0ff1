/*
 * Best-effort diagnostics hook: AddRef hands an object to the diagnostic service and starts memory
 * logging, but does nothing while Accessor is unset or yields no service.
 */
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client
{
    public static class Memory
    {
        public static IAccessor Accessor { get; set; }

        public static void AddRef(object @object)
        {
            var diagnosticService = Accessor?.Get<IDiagnosticService>();
            if (diagnosticService == null) return;
            diagnosticService.AddMemoryRef(@object);
            diagnosticService.StartMemoryLogging();
        }
    }
}
