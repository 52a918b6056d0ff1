/*
 * Reads planned activities from the local SQLite database on top of the generic SQLite repository
 * base. Both queries filter on the member's id in SQL, and creating an activity for a member is
 * not supported here.
 */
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
    public class PlannedActivityRepository : SQLiteRepository<PlannedActivity, string>, IPlannedActivityRepository
    {
        public PlannedActivityRepository(SQLiteConnection connection, IAccessor accessor) : base(connection, accessor)
        {
        }

        public PlannedActivity Create(Member member) => throw new NotSupportedException();

        /// <summary>
        /// The predicate runs in memory; no caller passes an ordering.
        /// </summary>
        public PlannedActivity[] Get(Member member, Expression<Func<PlannedActivity, bool>> predicate, IOrderingInfo<PlannedActivity> orderInfo = null)
        {
            // Only the member filter is translated to SQL; a null predicate returns every row of
            // the member as it is.
            var activities = Connection.Table<PlannedActivity>().Where(x => x.MemberId == member.Id).ToArray();
            return predicate == null ? activities : activities.AsQueryable().Where(predicate).ToArray();
        }

        /// <summary>
        /// All three conditions run in SQL, and an activity dated exactly at onOrAfter is included.
        /// </summary>
        public PlannedActivity[] GetInstancesOfScheduledWorkout(Member member, int workoutId, DateTime onOrAfter) =>
            Connection.Table<PlannedActivity>()
                .Where(x => x.MemberId == member.Id && x.WorkoutId == workoutId && x.Date >= onOrAfter)
                .ToArray();
    }
}
