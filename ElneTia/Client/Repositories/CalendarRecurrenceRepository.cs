/*
 * Stores calendar recurrences in SQLite under string keys and lists the recurrences of a member.
 */
using System.Collections.Generic;
using System.Linq;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Repository;
using SQLite;

namespace ElneTia.Client.Repositories
{
    public class CalendarRecurrenceRepository : SQLiteRepository<CalendarRecurrence, string>, ICalendarRecurrenceRepository
    {
        public CalendarRecurrenceRepository(SQLiteConnection connection, IAccessor accessor) : base(connection, accessor)
        {
        }

        /// <summary>
        /// Matches on the member's id, so member must be non-null. The array is filled before
        /// returning, so the query runs here.
        /// </summary>
        public IEnumerable<CalendarRecurrence> GetRecurrencesForMember(Member member) =>
            Connection.Table<CalendarRecurrence>().Where(x => x.MemberId == member.Id).ToArray();
    }
}
