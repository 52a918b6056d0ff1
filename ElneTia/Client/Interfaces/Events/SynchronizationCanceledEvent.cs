/*
 * Canceled-synchronization event whose payload is a DateTime value.
 */
using System;
using ElneTia.Client.Interfaces.Events;

namespace ElneTia.Client.Interfaces.Events
{
    public class SynchronizationCanceledEvent : Event<DateTime>
    {
        public SynchronizationCanceledEvent(DateTime item) : base(item)
        {
        }
    }
}
