/*
 * In-ride control point: overrides the base control point's UUID and service UUID. It builds the
 * start and stop calibration commands from its SystemId through Kinetic.InRide. Its UUID bytes are
 * reversed into a new array on each access.
 */
using System.Linq;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class InRideControlPoint : KineticControlPoint
    {
        public override byte[] Uuid => new byte[] { 0xE9, 0x41, 0x01, 0x02, 0xB4, 0x34, 0x44, 0x6B, 0xB5, 0xCC, 0x36, 0x59, 0x2F, 0xC4, 0xC7, 0x24 }.Reverse().ToArray();

        public override byte[] ServiceUuid => ServiceUuids.KineticInRide;

        public override byte[] StartCalibrationCommandData => Kinetic.InRide.StartCalibrationCommandData(this.SystemId);

        public override byte[] StopCalibrationCommandData => Kinetic.InRide.StopCalibrationCommandData(this.SystemId);
    }
}
