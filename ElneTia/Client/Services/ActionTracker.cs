/*
 * Writes tracked user actions as comma-separated lines to the tracking log. The constructor seeds
 * the member id, then keeps it and the active workout record guid current from the member service
 * and the message bus. Track joins the event id, those two values, the OS, version and idiom, and
 * the JSON-encoded value. A failure while logging is reported at low severity instead of being
 * thrown.
 */
namespace ElneTia.Client.Services
{
    using System;
    using System.Reactive.Linq;
    using Interfaces;
    using Interfaces.Events;
    using Newtonsoft.Json;
    using ElneTia.Extensions;
    using ElneTia.Interfaces;

    /// <summary>
    /// Service that tracks events for later analysis.
    /// </summary>
    public class ActionTracker : IActionTracker
    {
        private readonly IReportingService _reportingService;
        private readonly ISystemInfoProvider _systemInfoProvider;
        /// <summary>
        /// Null until a member is known; a null member from CurrentMemberChanged clears it again.
        /// </summary>
        private int? _memberId;
        private string _workoutRecordGuid;

        public ActionTracker(
            IReportingService reportingService,
            ISystemInfoProvider systemInfoProvider,
            IMemberService memberService,
            IMessageBus bus)
        {
            _reportingService = reportingService;
            _systemInfoProvider = systemInfoProvider;
            _memberId = memberService?.CurrentMember?.Id;

            if (memberService != null)
            {
                memberService.CurrentMemberChanged.Subscribe(m => { _memberId = m?.Id; });
            }

            bus.OfType<ActiveWorkoutPlayerChangedEvent>().Subscribe(e =>
            {
                // Item acts as a flag: when it is false, or the event is null, the guid is
                // cleared; otherwise the event's WorkoutRecordGuid is kept.
                var shouldTrackWorkoutRecordGuid = e?.Item ?? false;
                _workoutRecordGuid = shouldTrackWorkoutRecordGuid ? e.WorkoutRecordGuid : null;
            });
        }

        /// <summary>
        /// Track the specified trackingAction.
        /// </summary>
        /// <param name="trackingAction">Data bag containing relevant data about the action.</param>
        public virtual void Track(ITrackingAction trackingAction)
        {
            try
            {
                TrackingLastFileLogger.Log(BuildTrackedActionLogString(trackingAction.EventId, trackingAction.Value), "TrackedAction", false);
            }
            catch (Exception e)
            {
                _reportingService.LogAndReport(
                    "ActionTracker",
                    new Exception("Failed to log tracking action " + trackingAction?.GetType()?.Name + ".", e),
                    ReportSeverity.Low);
            }
        }

        private string BuildTrackedActionLogString(string eventId, string value)
        {
            // Null parts become empty fields, so each field keeps its position. The value is
            // JSON-serialized, so a string shows quoted. Example: event Tap, member 42, no
            // workout, value on gives Tap,42,os,version,idiom,,"on".
            return string.Join(",", eventId, _memberId?.ToString(), _systemInfoProvider.Os, _systemInfoProvider.Version, _systemInfoProvider.Idiom, _workoutRecordGuid, JsonConvert.SerializeObject(value));
        }
    }
}
