using System.Threading.Tasks;
using ElneTia.Client.Domain;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Provides access to things you might want to do with WorkoutRecords that don't neatly fit into the model.
    /// </summary>
    public interface IWorkoutRecordService
    {
        /// <summary>
        /// Deletes the specified workout record.
        /// </summary>
        /// <param name="workoutRecord">The workout record.</param>
        Task Delete(WorkoutRecord workoutRecord);

        /// <summary>
        /// Syncs the specified workout record.
        /// </summary>
        /// <param name="workoutRecord">The workout record.</param>
        /// <param name="reprocess">When true, the record will have its data files regenerated. Use this if the device has been
        /// disconnected in the middle of the ride.</param>
        Task Sync(WorkoutRecord workoutRecord, bool reprocess = false);
    }
}
