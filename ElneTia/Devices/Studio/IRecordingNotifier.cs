/*
 * Offers Notify, which takes a network type and a message, and a Notified event.
 */
using System;

namespace ElneTia.Devices.Studio
{
    public interface IRecordingNotifier
    {
        event EventHandler<EventArgs<RecordingNotification>> Notified;
        void Notify(NetworkType type, string message);
    }
}
