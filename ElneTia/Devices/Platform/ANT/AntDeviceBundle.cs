/*
 * Holds one ANT device together with its channel id and the time its last message arrived, for
 * lost-device tracking.
 */
using ElneTia.Devices.HAL.ANT.Interfaces;
using System;

namespace ElneTia.Devices.Platform.ANT
{
    public class AntDeviceBundle
    {
        public AntChannelId ChannelId { get; set; }
        public DateTimeOffset LastMessage { get; set; }

        public AbstractAntNonAndroidDevice Device { get; set; }
        public AbstractAntNonAndroidDevice DeviceInterface { get { return Device; } }
    }
}
