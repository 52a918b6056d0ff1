/*
 * Declares the generation of workout chart images as SVG or PNG bytes, keyed by image size.
 */
using System.Collections.Generic;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Services;

namespace ElneTia.Shared.Services.Interfaces
{
    public interface IChartImageService
    {
        /// <summary>
        /// Results are keyed by ImageSize, so a size requested twice can still map to only one
        /// entry.
        /// </summary>
        IDictionary<ImageSize, byte[]> GenerateSvgs(int totalTicks, ImageSize[] sizes, ICourseData[] courseData);

        IDictionary<ImageSize, byte[]> GeneratePngs(int totalTicks, ImageSize[] sizes, ICourseData[] courseData);

        /// <summary>
        /// These overloads also take the original and current ride FTP and the recorded samples
        /// along with the course data.
        /// </summary>
        IDictionary<ImageSize, byte[]> GenerateSvgs(int totalTicks, ImageSize[] sizes, ICourseData[] courseData, int originalRideFtp, int currentRideFtp, IWorkoutData[] workoutData);

        IDictionary<ImageSize, byte[]> GeneratePngs(int totalTicks, ImageSize[] sizes, ICourseData[] courseData, int originalRideFtp, int currentRideFtp, IWorkoutData[] workoutData);
    }
}
