using System;
using ElneTia.Client.Interfaces;
using ElneTia.Client.WellKnown;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Services;
using SkiaSharp;

namespace ElneTia.Client.Services
{
    /// <summary>
    /// Sizes of the chart images the client stores, and the size of a stored image. Ride and workout
    /// charts fill the same card as the map of an outside ride, so they share its size.
    /// </summary>
    public class ImageSizeService : IImageSizeService
    {
        private readonly IFileStore _fileStore;

        public ImageSizeService(IFileStore fileStore)
        {
            _fileStore = fileStore ?? throw new ArgumentNullException(nameof(fileStore));
        }

        public ImageParameters CareerImageParameters { get; } = ImageSizes.MapStandardSize.ToParameters();

        public ImageParameters WorkoutImageParameters { get; } = ImageSizes.MapStandardSize.ToParameters();

        /// <summary>
        /// Width and height in pixels; a file that holds no image throws ArgumentException, so the
        /// fix-up draws it again.
        /// </summary>
        public Tuple<int, int> GetDimensions(IFileId fileId)
        {
            using (var data = SKData.CreateCopy(_fileStore.ReadArray(fileId)))
            using (var codec = SKCodec.Create(data))
            {
                if (codec == null)
                {
                    throw new ArgumentException($"{fileId} holds no image", nameof(fileId));
                }
                return Tuple.Create(codec.Info.Width, codec.Info.Height);
            }
        }
    }
}
