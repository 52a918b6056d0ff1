/*
 * Reads from SQLite the plan workouts that belong to given plans.
 */
using System.Linq;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Repository;
using SQLite;

namespace ElneTia.Client.Repositories
{
    public class PlanWorkoutRepository : SQLiteRepository<PlanWorkout, int>, IPlanWorkoutRepository
    {
        public PlanWorkoutRepository(SQLiteConnection connection, IAccessor accessor) : base(connection, accessor)
        {
        }

        public PlanWorkout[] FindAll(Plan[] plans)
        {
            // The plan ids are collected first, and the table predicate keeps rows whose PlanId is
            // in that list.
            var ids = plans.Select(x => x.Id).ToArray();
            return Connection.Table<PlanWorkout>().Where(x => Enumerable.Contains(ids, x.PlanId)).ToArray();
        }
    }
}
