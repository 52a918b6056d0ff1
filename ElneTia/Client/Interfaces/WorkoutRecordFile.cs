/*
 * Holds a recorded ride's data as typed arrays, and a course as its points together with its
 * length in ticks. WorkoutRecordFile checks each array in its constructor and takes the file id
 * from the record. It takes the workout interval as the first interval that reports being one, and
 * the total ticks as that interval's end. The explicit interface members hand out the same arrays
 * under their interface element types.
 */
using System.Linq;
using ElneTia.Client.Domain;
using ElneTia.Client.Extensions;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Domain;
using ElneTia.Shared.Services.Extensions;
using WorkoutRecord = ElneTia.Client.Domain.WorkoutRecord;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// A course's points together with the tick at which the course ends.
    /// </summary>
    public class WorkoutCourseData
    {
        public ICourseData[] CourseData { get; }
        public int TotalTicks { get; }

        public WorkoutCourseData
        (
            System.Collections.Generic.IEnumerable<ICourseData> courseData
        )
        {
            // The sequence is copied into an array, so later changes to the caller's sequence
            // leave the course as it was.
            CourseData = courseData.ToArray();

            // The length is the Seconds of the last point. For example, points at 0, 300 and 600
            // give 600, and no points give 0.
            TotalTicks = CourseData.LastOrDefault()?.Seconds ?? 0;
        }

        /// <summary>
        /// With TotalTicks 600, tick 600 and any later tick are final. With an empty course, every
        /// tick from 0 up is final.
        /// </summary>
        public bool IsFinalTickOrLater(int tick) => tick >= TotalTicks;
    }

    public class WorkoutRecordFile : IWorkoutRecordData
    {
        /// <summary>
        /// Reads the arrays off data before the checks below run, so data itself must be non-null.
        /// </summary>
        public WorkoutRecordFile(WorkoutRecord workoutRecord, IConcreteWorkoutRecordData data)
            : this(workoutRecord, data.WorkoutData, data.IntervalData, data.CourseData, data.CourseIntervalData, data.ExtendIntervalData)
        {
        }

        public WorkoutRecordFile(WorkoutRecord workoutRecord, WorkoutData[] data, IntervalData[] intervalData, CourseData[] courseData, CourseIntervalData[] courseIntervalData, ExtendInterval[] extendIntervalData)
        {
            // Each array is required, but it may be empty.
            if (workoutRecord == null) throw new System.ArgumentNullException(nameof(workoutRecord));
            if (data == null) throw new System.ArgumentNullException(nameof(data));
            if (extendIntervalData == null) throw new System.ArgumentNullException(nameof(extendIntervalData));
            if (intervalData == null) throw new System.ArgumentNullException(nameof(intervalData));
            if (courseData == null) throw new System.ArgumentNullException(nameof(courseData));
            if (courseIntervalData == null) throw new System.ArgumentNullException(nameof(courseIntervalData));

            Id = workoutRecord.GetDataFileId();
            CourseData = courseData;
            CourseIntervalData = courseIntervalData;
            ExtendIntervalData = extendIntervalData;
            IntervalData = intervalData;
            WorkoutData = data;
            // Null when no interval reports being the workout interval.
            WorkoutInterval = intervalData.FirstOrDefault(x => x.IsWorkoutInterval());
            WorkoutRecord = workoutRecord;

            // Zero when there is no workout interval.
            TotalTicksInWorkout = WorkoutInterval?.End ?? 0;
        }

        public IFileId Id { get; }
        public CourseData[] CourseData { get; }    
        public CourseIntervalData[] CourseIntervalData { get; }
        public ExtendInterval[] ExtendIntervalData { get; }
        public WorkoutData[] WorkoutData { get; }
        public IntervalData[] IntervalData { get; }
        public IIntervalData WorkoutInterval { get; }
        public WorkoutRecord WorkoutRecord { get; }
        public int TotalTicksInWorkout { get; }

        ICourseData[] IWorkoutRecordData.CourseData => CourseData;
        ICourseIntervalData[] IWorkoutRecordData.CourseIntervalData => CourseIntervalData;
        IExtendInterval[] IWorkoutRecordData.ExtendIntervalData => ExtendIntervalData;
        IIntervalData[] IWorkoutRecordData.IntervalData => IntervalData;
        IWorkoutData[] IWorkoutRecordData.WorkoutData => WorkoutData;
    }
}
