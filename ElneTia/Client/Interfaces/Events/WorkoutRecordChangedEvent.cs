/*
 * Event whose payload is a WorkoutRecord, passed to the Event base.
 */
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces.Events;

namespace ElneTia.Client.Interfaces.Events
{
    public class WorkoutRecordChangedEvent : Event<WorkoutRecord>
    {
        public WorkoutRecordChangedEvent(WorkoutRecord workoutRecord) : base(workoutRecord)
        {
        }
    }
}
