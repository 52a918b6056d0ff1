/*
 * Repository contract for plan workouts, with a lookup that takes an array of plans.
 */
using ElneTia.Client.Domain;
using ElneTia.Interfaces;

namespace ElneTia.Client.Interfaces
{
    public interface IPlanWorkoutRepository : IRepository<PlanWorkout>, IRepository
    {
        PlanWorkout[] FindAll(Plan[] plans);
    }
}
