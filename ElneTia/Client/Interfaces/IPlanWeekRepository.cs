/*
 * Repository contract for plan weeks, with a lookup taking an array of plans.
 */
using ElneTia.Client.Domain;
using ElneTia.Interfaces;

namespace ElneTia.Client.Interfaces
{
    public interface IPlanWeekRepository : IRepository<PlanWeek>, IRepository
    {
        PlanWeek[] FindAll(Plan[] plans);
    }
}
