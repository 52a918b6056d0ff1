/*
 * Repository contract for plans, adding a category filter and a detailed single-plan lookup by id
 * to the generic repository.
 */
using ElneTia.Client.Domain;
using ElneTia.Client.Queries;
using ElneTia.Interfaces;

namespace ElneTia.Client.Interfaces
{
    public interface IPlanRepository : IRepository<Plan>, IRepository
    {
        Plan[] FindAll(PlanCategory[] categories);
        GetPlanDetailsQueryResult GetPlanDetailsById(int planId);
    }
}
