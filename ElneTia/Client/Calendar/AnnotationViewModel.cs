/*
 * A calendar entry for an annotation on one day. It is always a day item and never a week item,
 * reports its type as "annotation", and has nothing to release on Dispose.
 */
using System;

namespace ElneTia.Client.Calendar
{
    public class AnnotationViewModel : ICalendarItem
    {
        public string Title { get; set; }
        public string EntityId { get; set; }
        public string ItemType { get { return "annotation"; } }
        public DateTime Date { get; set; }
        public bool IsFirstDayItemForDay { get; set; }
        public bool IsToday { get; set; }
        public bool IsDayItem { get { return true; } }
        public bool IsWeekItem { get { return false; } }
        public byte StyleIndex { get; set; }
        public void Dispose()
        {
        }
    }
}
