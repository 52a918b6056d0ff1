/*
 * Failed-synchronization event; T is only a type argument, and the payload is a DateTime.
 */
using System;
using ElneTia.Client.Interfaces.Events;

namespace ElneTia.Client.Interfaces.Events
{
    public class SynchronizationFailedEvent<T> : Event<DateTime>
    {
        public SynchronizationFailedEvent(DateTime item) : base(item)
        {
        }
    }
}
