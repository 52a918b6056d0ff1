using ElneTia.Client.Domain;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Interactions with ride downloads on the server.
    /// </summary>
    public interface IRideDownloadService
    {
        /// <summary>
        /// Downloads the specified workout record.
        /// </summary>
        /// <param name="workoutRecord">The workout record.</param>
        /// <returns></returns>
        IJob<WorkoutRecord> Download(WorkoutRecord workoutRecord, int retries = 0);
    }
}
