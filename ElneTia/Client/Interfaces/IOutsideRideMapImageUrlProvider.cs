using ElneTia.Client.Domain;
using ElneTia.Shared.Services.Services;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Provides the url of a map image for an outside ride.
    /// </summary>
    public interface IOutsideRideMapImageUrlProvider
    {
        /// <summary>
        /// Returns the map image url for the ride at the requested image size.
        /// </summary>
        string GetMapImageUrl(WorkoutRecord ride, ImageSize size);
    }
}
