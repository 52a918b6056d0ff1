using ElneTia.Client.Domain;
using ElneTia.Interfaces;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    ///     Interface to describe the file based components of a WorkoutRecord
    /// </summary>
    public interface IWorkoutRecordData
    {
        /// <summary>
        ///     Gets the advanced course data.
        /// </summary>
        /// <value>
        ///     The advanced course data.
        /// </value>
        ICourseData[] CourseData { get; }

        /// <summary>
        ///     Gets the advanced course interval data.
        /// </summary>
        /// <value>
        ///     The advanced course interval data.
        /// </value>
        ICourseIntervalData[] CourseIntervalData { get; }

        /// <summary>
        ///     Gets the extend interval data.
        /// </summary>
        /// <value>
        ///     The extend interval data.
        /// </value>
        IExtendInterval[] ExtendIntervalData { get; }

        /// <summary>
        ///     Gets the workout interval data.
        /// </summary>
        /// <value>
        ///     The interval data.
        /// </value>
        IIntervalData[] IntervalData { get; }

        /// <summary>
        ///     Gets the workout data.
        /// </summary>
        /// <value>
        ///     The workout data.
        /// </value>
        IWorkoutData[] WorkoutData { get; }

        /// <summary>
        ///     Gets the workout interval.
        /// </summary>
        /// <value>
        /// The workout interval.
        /// </value>
        IIntervalData WorkoutInterval { get; }

        /// <summary>
        /// Gets the workout record.
        /// </summary>
        /// <value>
        /// The workout record.
        /// </value>
        WorkoutRecord WorkoutRecord { get; }
    }
}
