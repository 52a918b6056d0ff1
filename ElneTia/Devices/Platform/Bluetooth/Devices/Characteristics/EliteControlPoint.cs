using System.Linq;
using ElneTia.Devices.Platform.ANT;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    /// <summary>
    /// Elite trainer control point in the Elite service. The project drives Elite trainers over
    /// FE-C (EliteProductBehavior), so the commands are the FE-C target power (0x31, 1/4 W) and
    /// basic resistance (0x30, 0.5 %) pages that FecDevice sends.
    /// </summary>
    public class EliteControlPoint : ControlPointDecoder, INeedsNotifications
    {
        public override byte[] Uuid => new byte[] { 0x34, 0x7b, 0x00, 0x10, 0x76, 0x35, 0x40, 0x8b, 0x89, 0x18, 0x8f, 0xf3, 0x94, 0x9c, 0xe5, 0x92 }.Reverse().ToArray();
        public override byte[] ServiceUuid => ServiceUuids.Elite;

        public override void HandleAttributeReceived(IAttribute attribute)
        {
        }

        public void SetLoad(ushort watts)
        {
            var quarterWatts = (ushort)(watts * 4);
            WriteToControlPoint(new byte[] { (byte)AntFecReferenceLibrary.ANTMessageID.TargetPower_0x31, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, (byte)quarterWatts, (byte)(quarterWatts >> 8) });
        }

        public void SetResistanceMode(float scale)
        {
            WriteToControlPoint(new byte[] { (byte)AntFecReferenceLibrary.ANTMessageID.BasicResistance_0x30, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, (byte)(scale * 2f * 100f) });
        }
    }
}
