using ElneTia.Client.Domain;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Service to load raw records from [encrypted] workout record files.
    /// </summary>
    public interface IWorkoutRecordFileReader
    {
        /// <summary>
        /// Reads the raw data stored in the record's file.
        /// </summary>
        WorkoutRecordFile Read(WorkoutRecord workoutRecord);
    }
}
