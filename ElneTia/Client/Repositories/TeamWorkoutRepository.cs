/*
 * Looks up the workouts linked to any of several teams in the local SQLite database.
 */
using System.Linq;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Repository;
using SQLite;

namespace ElneTia.Client.Repositories
{
    public class TeamWorkoutRepository : SQLiteRepository<TeamWorkout, int>, ITeamWorkoutRepository
    {
        public TeamWorkoutRepository(SQLiteConnection connection, IAccessor accessor) : base(connection, accessor)
        {
        }

        public TeamWorkout[] FindAll(Team[] teams)
        {
            // The team ids go into a plain array so the Contains below can become an SQL IN list.
            var ids = teams.Select(x => x.Id).ToArray();
            return Connection.Table<TeamWorkout>().Where(x => Enumerable.Contains(ids, x.TeamId)).ToArray();
        }
    }
}
