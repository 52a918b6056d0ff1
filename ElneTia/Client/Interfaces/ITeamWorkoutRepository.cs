/*
 * Repository contract for team workouts, with a lookup that takes an array of teams.
 */
using ElneTia.Client.Domain;
using ElneTia.Interfaces;

namespace ElneTia.Client.Interfaces
{
    public interface ITeamWorkoutRepository : IRepository<TeamWorkout>, IRepository
    {
        TeamWorkout[] FindAll(Team[] teams);
    }
}
