using System;
using System.IO;
using ElneTia.Interfaces;

namespace ElneTia.NonPortable.Extensions
{
    /// <summary>
    /// Maps file ids ("container:name") to paths under the data folder set at startup.
    /// </summary>
    public static class FileHelpers
    {
        public static string Root { get; private set; } = ".";

        public static void SetRoot(string root)
        {
            Root = Path.GetFullPath(root);
        }

        public static string ToPath(this IFileId fileId)
        {
            return Path.Combine(Root, fileId.Container, fileId.Name ?? string.Empty);
        }

        public static string ToFileUrl(this IFileId fileId)
        {
            return new Uri(Path.GetFullPath(fileId.ToPath())).AbsoluteUri;
        }
    }
}
