/*
 * Failed-synchronization event for one item of type T, with no extra data.
 */
namespace ElneTia.Client.Interfaces.Events
{
    public class IndividualSynchronizationFailedEvent<T> : Event<T>
    {
        public IndividualSynchronizationFailedEvent(T item) : base(item)
        {
        }
    }
}
