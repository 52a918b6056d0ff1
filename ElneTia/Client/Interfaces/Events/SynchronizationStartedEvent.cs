/*
 * Started-synchronization event whose payload is a DateTime value.
 */
using System;
using ElneTia.Client.Interfaces.Events;

namespace ElneTia.Client.Interfaces.Events
{
    public class SynchronizationStartedEvent : Event<DateTime>
    {
        public SynchronizationStartedEvent(DateTime item) : base(item)
        {
        }
    }
}
