/*
 * Base class for tracking actions: it holds an event id and an optional value, both fixed at
 * construction.
 */
using ElneTia.Interfaces;

namespace ElneTia.Shared.Services.TrackedActions
{
    public abstract class TrackingAction : ITrackingAction
    {
        protected TrackingAction(string eventId, string value = null)
        {
            EventId = eventId;
            Value = value;
        }
        
        public string EventId { get; }
        public string Value { get; }
    }
}
