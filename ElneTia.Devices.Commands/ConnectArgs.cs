/*
 * Carries the connect target id; ToString prints it as a flag, so DeviceId 7 gives -DeviceId 7 and
 * null gives -DeviceId with nothing after it.
 */
using ElneTia.Devices.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{
    public class ConnectArgs
    {
        public virtual string DeviceId { get; set; }

        public override string ToString()
        {
            return "-DeviceId " + DeviceId;
        }
    }
}
