using ElneTia.Client.Domain;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Factory for creating IWorkoutRecorder's
    /// </summary>
    public interface IWorkoutRecorderFactory
    {
        /// <summary>
        /// Creates a new IWorkoutRecorder tied to the specified record.
        /// </summary>
        /// <param name="record">The record.</param>
        IWorkoutRecorder CreateRecorder(WorkoutRecord record);
    }
}
