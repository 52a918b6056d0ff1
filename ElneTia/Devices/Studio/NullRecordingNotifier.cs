/*
 * Notifier that discards every notification, so its Notified event is never raised.
 */
using System;

namespace ElneTia.Devices.Studio
{
    public class NullRecordingNotifier : IRecordingNotifier
    {
        public event EventHandler<EventArgs<RecordingNotification>> Notified;

        public void Notify(NetworkType type, string message)
        {
        }
    }
}
