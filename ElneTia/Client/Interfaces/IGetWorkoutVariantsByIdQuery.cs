/*
 * Gets a workout's variants, either as variant records or as ordered workouts.
 */
using ElneTia.Client.Domain;

namespace ElneTia.Client.Interfaces
{
    public interface IGetWorkoutVariantsByIdQuery
    {
        WorkoutVariant[] Execute(int workoutId);
        Workout[] GetVariantsInPresentationOrder(int workoutId);
    }
}
