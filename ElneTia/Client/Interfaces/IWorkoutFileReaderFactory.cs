/*
 * Checks a workout file's validity by workout id, and opens a reader for a workout.
 */
namespace ElneTia.Client.Interfaces
{
    public interface IWorkoutFileReaderFactory
    {
        bool IsWorkoutFileValid(int workoutId);
        IWorkoutFileReader Read(Domain.Workout workout);
    }
}
