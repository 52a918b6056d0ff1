/*
 * Canceled-synchronization event for one item of type T, with no extra data.
 */
namespace ElneTia.Client.Interfaces.Events
{
    public class IndividualSynchronizationCanceledEvent<T> : Event<T>
    {
        public IndividualSynchronizationCanceledEvent(T item) : base(item)
        {
        }
    }
}
