/*
 * Opens an embedded resource, found by name, as a stream.
 */
using System.IO;

namespace ElneTia.Client.Interfaces
{
    public interface IEmbeddedResourceService
    {
        Stream GetManifestResourceStream(string resourceName);
    }
}
