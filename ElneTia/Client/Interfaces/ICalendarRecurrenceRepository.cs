/*
 * Repository of calendar recurrences that adds a query returning all recurrences for one member.
 */
using System.Collections.Generic;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;

namespace ElneTia.Client.Interfaces
{
    public interface ICalendarRecurrenceRepository : IRepository<CalendarRecurrence>
    {
        IEnumerable<CalendarRecurrence> GetRecurrencesForMember(Member member);
    }
}
