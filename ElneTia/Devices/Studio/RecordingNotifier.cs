/*
 * Raises Notified for each logged line whose network type is in the set given at construction;
 * lines of other types are dropped.
 */
using System;
using System.Linq;

namespace ElneTia.Devices.Studio
{
    public class RecordingNotifier : IRecordingNotifier
    {
        public readonly NetworkType[] _types;

        public RecordingNotifier(NetworkType[] types)
        {
            // Copied, so later changes to the caller's array do not alter the filter.
            this._types = types.ToArray();
        }

        public event EventHandler<EventArgs<RecordingNotification>> Notified;

        public void Notify(NetworkType type, string item)
        {
            if (_types.Contains(type))
            {
                Notified?.Invoke(this, new EventArgs<RecordingNotification>(new RecordingNotification(type, item)));
            }
        }
    }
}
