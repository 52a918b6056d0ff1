/*
 * Completed-synchronization event carrying the SyncInfo<T> of added, changed and removed items.
 */
using ElneTia.Client.Interfaces.Events;

namespace ElneTia.Client.Interfaces.Events
{
    public class SynchronizationCompletedEvent<T> : Event<SyncInfo<T>>
    {
        public SynchronizationCompletedEvent(SyncInfo<T> item) : base(item)
        {
        }
    }
}
