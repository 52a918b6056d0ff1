/*
 * Completed-synchronization event whose payload is a DateTime value.
 */
using System;
using ElneTia.Client.Interfaces.Events;

namespace ElneTia.Client.Interfaces.Events
{
    public class SynchronizationCompletedEvent : Event<DateTime>
    {
        public SynchronizationCompletedEvent(DateTime item) : base(item)
        {
        }
    }
}
