/*
 * Event tracking in which Track takes an optional string property map that defaults to null.
 */
using System.Collections.Generic;

namespace ElneTia.Client.Interfaces
{
    public interface IEventTrackingService
    {
        void Identify();
        void Init();
        void Track(string @event, IDictionary<string,string> properties = null);
        void TimeEvent(string @event);
    }
}
