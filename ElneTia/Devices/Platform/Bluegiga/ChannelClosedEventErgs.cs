/*
 * Carries the two flags a channel reports when it closes: whether a reconnect may be retried and
 * whether the connection timed out.
 */
using ElneTia.Devices.Platform.Bluegiga.BluegigaCommands;

namespace ElneTia.Devices.Platform.Bluegiga
{
    internal class ChannelClosedEventErgs
    {
        public readonly bool CanRetryConnection;
        public readonly bool ConnectionTimedOut;

        public ChannelClosedEventErgs(bool canRetryConnection, bool connectionTimedOut)
        {
            CanRetryConnection = canRetryConnection;
            ConnectionTimedOut = connectionTimedOut;
        }
    }
}
