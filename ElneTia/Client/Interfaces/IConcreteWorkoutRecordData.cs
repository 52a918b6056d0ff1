/*
 * Bundles one workout's recorded data as one array per kind: course, course interval, extended
 * interval, interval and workout data, plus a single separate WorkoutInterval entry.
 */
using ElneTia.Client.Domain;
using ElneTia.Shared.Services.Domain;

namespace ElneTia.Client.Interfaces
{
    public interface IConcreteWorkoutRecordData
    {
        CourseData[] CourseData { get; }
        CourseIntervalData[] CourseIntervalData { get; }
        ExtendInterval[] ExtendIntervalData { get; }
        IntervalData[] IntervalData { get; }
        WorkoutData[] WorkoutData { get; }
        IntervalData WorkoutInterval { get; }
    }
}
