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
    /// Teams; a member's teams are those a TeamMember row links to the member.
    /// </summary>
    public class TeamRepository : SQLiteRepository<Team, int>, ITeamRepository
    {
        public TeamRepository(SQLiteConnection connection, IAccessor accessor) : base(connection, accessor)
        {
            // The table the member's rows are joined through, which may not be in use yet.
            Connection.CreateTable<TeamMember>();
        }

        public Team[] FindAll(int[] ids) => Connection.Table<Team>().Where(x => Enumerable.Contains(ids, x.Id)).ToArray();

        /// <summary>
        /// The predicate runs in memory.
        /// </summary>
        public Team[] Get(Member member, Expression<Func<Team, bool>> predicate = null)
        {
            var teams = Connection.Query<Team>(
                "select Team.* from Team join TeamMember on TeamMember.TeamId = Team.Id where TeamMember.MemberId = ?",
                member.Id);
            return predicate == null ? teams.ToArray() : teams.AsQueryable().Where(predicate).ToArray();
        }
    }
}
