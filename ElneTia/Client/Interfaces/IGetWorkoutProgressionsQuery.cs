/*
 * Checks a workout for progressions and returns them as ordered workout arrays keyed by int.
 */
using System.Collections.Generic;
using ElneTia.Client.Domain;

namespace ElneTia.Client.Interfaces
{
    public interface IGetWorkoutProgressionsQuery
    {
        bool WorkoutHasProgressions(int workoutId);
        Dictionary<int, Workout[]> GetProgressionsInPresentationOrder(int workoutId, Member member);
    }
}
