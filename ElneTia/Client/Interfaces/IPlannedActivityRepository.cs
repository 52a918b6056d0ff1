/*
 * Repository contract for planned activities, scoped to a member: creation, predicate queries with
 * optional ordering, and lookup of a scheduled workout's instances on or after a date.
 */
using System;
using System.Linq.Expressions;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;

namespace ElneTia.Client.Interfaces
{
    public interface IPlannedActivityRepository : IRepository<PlannedActivity>, IRepository
    {
        PlannedActivity Create(Member member);
        PlannedActivity[] Get(Member member, Expression<Func<PlannedActivity, bool>> predicate, IOrderingInfo<PlannedActivity> orderInfo = null);
        PlannedActivity[] GetInstancesOfScheduledWorkout(Member member, int workoutId, DateTime onOrAfter);
    }
}
