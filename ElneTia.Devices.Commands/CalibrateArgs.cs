/*
 * Holds the calibrate target id and renders it back as a flag, for example -DeviceId 7.
 */
using ElneTia.Devices.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{
    public class CalibrateArgs
    {
        public virtual string DeviceId { get; set; }

        public override string ToString()
        {
            return "-DeviceId " + DeviceId;
        }
    }
}
