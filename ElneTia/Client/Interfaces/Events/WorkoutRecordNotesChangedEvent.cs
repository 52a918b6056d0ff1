/*
 * Notes-changed event whose payload is the WorkoutRecord concerned, passed to Event.
 */
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces.Events;

namespace ElneTia.Client.Interfaces.Events
{
    public class WorkoutRecordNotesChangedEvent : Event<WorkoutRecord>
    {
        public WorkoutRecordNotesChangedEvent(WorkoutRecord item) : base(item)
        {
        }
    }
}
