using System;
using System.Linq;
using System.Linq.Expressions;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Repository;
using SQLite;

namespace ElneTia.Client.Repositories
{
    /// <summary>
    /// Workouts; a member's workouts are those a MemberWorkout row links to the member. The queries nothing
    /// calls are not supported.
    /// </summary>
    public class WorkoutRepository : SQLiteRepository<Workout, int>, IWorkoutRepository
    {
        public WorkoutRepository(SQLiteConnection connection, IAccessor accessor) : base(connection, accessor)
        {
            // The table the member's rows are joined through, which may not be in use yet.
            Connection.CreateTable<MemberWorkout>();
        }

        // Enumerable.Contains spelled out: array.Contains binds to the span overload, which sqlite-net can't
        // turn into SQL (the repositories' other id lists do the same).
        public Workout[] FindAll(int[] id) => Connection.Table<Workout>().Where(x => Enumerable.Contains(id, x.Id)).ToArray();

        /// <summary>
        /// The predicate runs in memory; no caller passes an ordering.
        /// </summary>
        public Workout[] Get(Member member, Expression<Func<Workout, bool>> predicate = null, IOrderingInfo<Workout> orderInfo = null)
        {
            var workouts = Connection.Query<Workout>(
                "select Workout.* from Workout join MemberWorkout on MemberWorkout.WorkoutId = Workout.Id where MemberWorkout.MemberId = ?",
                member.Id);
            return predicate == null ? workouts.ToArray() : workouts.AsQueryable().Where(predicate).ToArray();
        }

        public T[] Get<T>(Member member, Plan plan, Expression<Func<Workout, bool>> predicate, Func<Workout, PlanWorkout, T> selector) =>
            throw new NotSupportedException();

        public Workout[] Get(Member member, Team team, Expression<Func<Workout, bool>> predicate, IOrderingInfo<Workout> orderInfo = null) =>
            throw new NotSupportedException();

        public Workout[] GetAssociatedWithTeams(Member member, Expression<Func<Workout, bool>> predicate, IOrderingInfo<Workout> orderInfo = null) =>
            throw new NotSupportedException();

        public Workout[] GetFavorities(Member member, Expression<Func<Workout, bool>> predicate = null, IOrderingInfo<Workout> orderInfo = null) =>
            throw new NotSupportedException();
    }
}
