/*
 * Started-synchronization event for one item of type T, with no extra data.
 */
namespace ElneTia.Client.Interfaces.Events
{
    public class IndividualSynchronizationStartedEvent<T> : Event<T>
    {
        public IndividualSynchronizationStartedEvent(T item) : base(item)
        {
        }
    }
}
