/*
 * Reports client device information (language, screen dimensions, manufacturer and model) as
 * tracked actions. The information is sent when InitializeAndTrackInfo is called, and again each
 * time a workout player becomes active for a workout record GUID not seen before. Subclasses
 * supply the platform-specific dimension, manufacturer and model strings. Each value is read and
 * tracked separately, so one failing source does not block the others.
 */
using System;
using System.Globalization;
using System.Reactive.Linq;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Interfaces.Events;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.TrackedActions;

namespace ElneTia.Client.Services
{
    public abstract class ClientDeviceInfoTracker : IClientDeviceInfoTracker
    {
        private readonly IActionTracker _actionTracker;

        public ClientDeviceInfoTracker(IActionTracker actionTracker, IMessageBus bus)
        {
            _actionTracker = actionTracker;
            // Distinct remembers every GUID for the life of the subscription, so each workout
            // record triggers at most one report. Events with no workout player are dropped before
            // that.
            bus.OfType<ActiveWorkoutPlayerChangedEvent>()
                .Where(e => e.WorkoutPlayer != null)
                .Select(e => e.WorkoutRecordGuid)
                .Distinct()
                .Subscribe(e => LogClientDeviceInfo());
        }

        public void InitializeAndTrackInfo()
        {
            LogClientDeviceInfo();
        }

        private void LogClientDeviceInfo()
        {
            SafeTrackAction(GetLanguage, v => new ClientDeviceLanguage(v));
            SafeTrackAction(GetClientDeviceScreenDimensions, v => new ClientDeviceScreenDimensions(v));
            SafeTrackAction(GetClientDeviceManufacturer, v => new ClientDeviceManufacturer(v));
            SafeTrackAction(GetClientDeviceModel, v => new ClientDeviceModel(v));
        }

        /// <summary>
        /// An exception from the source is logged and swallowed. A null value, whether returned or
        /// left after an exception, is not tracked.
        /// </summary>
        private void SafeTrackAction(Func<string> source, Func<string, ITrackingAction> actionFactory)
        {
            string value = null;
            try
            {
                value = source();
            }
            catch (Exception e)
            {
                TrackingLastFileLogger.Log("Failed to retrieve client device info due to exception: " + e, GetType().Name);
            }

            if (value != null)
            {
                _actionTracker.Track(actionFactory(value));
            }
        }

        protected string GetLanguage()
        {
            // Returns the culture's English display name, such as "English (United States)",
            // rather than a culture code.
            return CultureInfo.CurrentCulture.EnglishName;
        }

        protected string FormatDimensions(int width, int height)
        {
            // The larger side always comes first, so portrait and landscape give the same string:
            // 1080 by 1920 and 1920 by 1080 both give "1920x1080".
            if (width > height)
            {
                return string.Format("{0}x{1}", width, height);
            }
            return string.Format("{0}x{1}", height, width);
        }

        protected abstract string GetClientDeviceScreenDimensions();
        protected abstract string GetClientDeviceManufacturer();
        protected abstract string GetClientDeviceModel();
    }
}
