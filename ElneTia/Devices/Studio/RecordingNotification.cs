/*
 * Immutable pair of network type and logged line delivered to Notified subscribers.
 */
namespace ElneTia.Devices.Studio
{
    public class RecordingNotification
    {
        public RecordingNotification(NetworkType type, string item)
        {
            Item = item;
            Type = type;
        }

        public string Item { get; }

        public NetworkType Type { get; }
    }
}
