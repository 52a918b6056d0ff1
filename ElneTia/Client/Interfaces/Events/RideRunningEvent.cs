/*
 * Ride-running event whose payload is a single bool flag.
 */
using ElneTia.Client.Interfaces.Events;

namespace ElneTia.Client.Interfaces.Events
{
    public class RideRunningEvent : Event<bool>
    {
        public RideRunningEvent(bool item) : base(item)
        {
        }
    }
}
