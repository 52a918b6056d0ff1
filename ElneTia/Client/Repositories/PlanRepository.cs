/*
 * Reads plans from SQLite, either those in given categories or one plan's details through a query.
 */
using System.Linq;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Queries;
using ElneTia.Interfaces;
using ElneTia.Repository;
using SQLite;

namespace ElneTia.Client.Repositories
{
    public class PlanRepository : SQLiteRepository<Plan, int>, IPlanRepository
    {
        public PlanRepository(SQLiteConnection connection, IAccessor accessor) : base(connection, accessor)
        {
        }

        public Plan[] FindAll(PlanCategory[] categories)
        {
            // The category ids are collected first, so the table predicate tests each plan's
            // category against a plain list.
            var ids = categories.Select(x => x.Id).ToArray();
            return Connection.Table<Plan>().Where(x => Enumerable.Contains(ids, x.CategoryId)).ToArray();
        }

        /// <summary>
        /// A new query is built on each call over this repository's unit of work.
        /// </summary>
        public GetPlanDetailsQueryResult GetPlanDetailsById(int planId) => new GetPlanDetailsQuery(UnitOfWork).Execute(planId);
    }
}
