using System.Linq;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    /// <summary>
    /// The Wahoo trainer control point (A026E005-0A7D-4AB3-97FA-F1500F9FEB8B) in the cycling power
    /// service; subclasses build the commands and decode the replies.
    /// </summary>
    public abstract class CyclingPowerWahooControlPoint : ControlPointDecoder, INeedsNotifications
    {
        public override byte[] Uuid => new byte[] { 0xA0, 0x26, 0xE0, 0x05, 0x0A, 0x7D, 0x4A, 0xB3, 0x97, 0xFA, 0xF1, 0x50, 0x0F, 0x9F, 0xEB, 0x8B }.Reverse().ToArray();
        public override byte[] ServiceUuid => ServiceUuids.CyclingPower;
    }
}
