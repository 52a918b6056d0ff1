using ElneTia.Client.Domain;

namespace ElneTia.Client.Interfaces
{
    public interface IWorkoutPlayerFactory
    {
        /// <summary>
        /// Creates the specified workout.
        /// </summary>
        /// <param name="workout">The workout.</param>
        /// <returns></returns>
        IWorkoutPlayer Create(Workout workout);

        /// <summary>
        /// Creates a player for an existing record, for example to resume a ride.
        /// </summary>
        IWorkoutPlayer Create(WorkoutRecord workoutRecord);
    }
}
