/*
 * Holds one shared ImageSize, built from the arguments 340, 227 and 1.
 */
using ElneTia.Shared.Services.Services;

namespace ElneTia.Client.WellKnown
{
    public static class ImageSizes
    {
        public static readonly ImageSize MapStandardSize = new ImageSize(340, 227, 1);
    }
}
