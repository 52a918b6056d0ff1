/*
 * Started-synchronization event; T is only a type argument, and the payload is a DateTime.
 */
using System;
using ElneTia.Client.Interfaces.Events;

namespace ElneTia.Client.Interfaces.Events
{
    public class SynchronizationStartedEvent<T> : Event<DateTime>
    {
        public SynchronizationStartedEvent(DateTime item) : base(item)
        {
        }
    }
}
