/*
 * Completed-synchronization event for one item of type T, with no extra data added.
 */
using ElneTia.Client.Interfaces.Events;

namespace ElneTia.Client.Interfaces.Events
{
    public class IndividualSynchronizationCompletedEvent<T> : Event<T>
    {
        public IndividualSynchronizationCompletedEvent(T item) : base(item)
        {
        }
    }
}
