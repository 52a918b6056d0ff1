/*
 * Supplies image parameters for career and workout images, and a pair of integer dimensions for a
 * file id.
 */
using System;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Services;

namespace ElneTia.Client.Interfaces
{
    public interface IImageSizeService
    {
        ImageParameters CareerImageParameters { get; }
        ImageParameters WorkoutImageParameters { get; }
        Tuple<int,int> GetDimensions(IFileId fileId);
    }
}
