/*
 * Repository contract for teams, found by an array of ids or by member with an optional predicate.
 */
using System;
using System.Linq.Expressions;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;

namespace ElneTia.Client.Interfaces
{
    public interface ITeamRepository : IRepository<Team>, IRepository
    {
        Team[] FindAll(int[] ids);
        Team[] Get(Member member, Expression<Func<Team, bool>> predicate = null);
    }
}
