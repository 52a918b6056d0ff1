using ElneTia.Interfaces;
using ElneTia.NonPortable.Extensions;

namespace ElneTia.NonPortable
{
    /// <summary>
    /// The local path of a file id: the file the FileStore reads and writes under FileHelpers.Root.
    /// </summary>
    public class FilePathProvider : IFilePathProvider
    {
        public string GetPath(IFileId fileId) => fileId.ToPath();
    }
}
