/*
 * Repository contract for workouts: lookup by an array of ids, plus member-scoped queries that
 * each take a predicate and, except for the plan query, optional ordering.
 */
using System;
using System.Linq.Expressions;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;

namespace ElneTia.Client.Interfaces
{
    public interface IWorkoutRepository : IRepository<Workout>, IRepository
    {
        Workout[] FindAll(int[] id);
        Workout[] Get(Member member, Expression<Func<Workout, bool>> predicate = null, IOrderingInfo<Workout> orderInfo = null);

        /// <summary>
        /// The plan-scoped query passes each matching workout and its plan workout through the
        /// selector, so the caller picks the result type T; it takes no ordering argument.
        /// </summary>
        T[] Get<T>(Member member, Plan plan, Expression<Func<Workout, bool>> predicate,
            Func<Workout, PlanWorkout, T> selector);

        Workout[] Get(Member member, Team team, Expression<Func<Workout, bool>> predicate, IOrderingInfo<Workout> orderInfo = null);
        Workout[] GetAssociatedWithTeams(Member member, Expression<Func<Workout, bool>> predicate, IOrderingInfo<Workout> orderInfo = null);
        Workout[] GetFavorities(Member member, Expression<Func<Workout, bool>> predicate = null, IOrderingInfo<Workout> orderInfo = null);
    }
}
