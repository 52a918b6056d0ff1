using System;

#if WINDOWS_UWP
using System.Numerics;
#else
using System.Drawing;
#endif

namespace ElneTia.Shared.Services.Services
{
    public class ImageParameters
    {
        public ImageParameters(ImageSize size, string extension = "png")
        {
            if (string.IsNullOrWhiteSpace(extension))
            {
                throw new ArgumentNullException("extension");
            }

            Size = size;
            Extension = extension;
        }

        public ImageParameters(
            int width,
            int height,
            int scale = 1,
            string extension = "png")
            : this(new ImageSize(width, height, scale), extension)
        {
        }

        public ImageParameters(string size, int scale = 1, string extension = "png")
            : this(ImageSize.Parse(size, scale), extension)
        {
        }

        public ImageSize Size { get; }
        public string Extension { get; }
    }
}
