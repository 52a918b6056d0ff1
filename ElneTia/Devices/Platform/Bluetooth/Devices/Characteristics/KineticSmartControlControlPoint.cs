/*
 * Sends SmartControl trainer commands by emitting write requests whose bytes come from the
 * Kinetic.SmartControl builders. The base class supplies the write observable and the calibration
 * start and stop commands.
 */
using System.Linq;
using ElneTia.Shared.Services.Interfaces.Enums;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class KineticSmartControlControlPoint : KineticControlPoint
    {
        public override byte[] Uuid => new byte[] { 0xE9, 0x41, 0x02, 0x03, 0xB4, 0x34, 0x44, 0x6B, 0xB5, 0xCC, 0x36, 0x59, 0x2F, 0xC4, 0xC7, 0x24 }.Reverse().ToArray();
        public override byte[] ServiceUuid => ServiceUuids.KineticSmartControl;
        public override byte[] StartCalibrationCommandData => Kinetic.SmartControl.StartCalibrationCommandData();
        public override byte[] StopCalibrationCommandData => Kinetic.SmartControl.StopCalibrationCommandData();

        public void SetLoad(ushort watts)
        {
            WriteToCharacteristicSubject.OnNext(new WriteToCharacteristicRequest
            {
                Data = Kinetic.SmartControl.SetErgModeCommandData(watts)
            });
        }

        /// <summary>
        /// The StandardLevel value is cast to a byte, so its underlying numeric value is what the
        /// command carries.
        /// </summary>
        public void SetStandardMode(StandardLevel eLevel)
        {
            WriteToCharacteristicSubject.OnNext(new WriteToCharacteristicRequest
            {
                Data = Kinetic.SmartControl.SetFluidModeCommandData((byte)eLevel)
            });
        }

        /// <summary>
        /// The float scale is passed to the command builder unchanged.
        /// </summary>
        public void SetResistanceMode(float fpScale)
        {
            WriteToCharacteristicSubject.OnNext(new WriteToCharacteristicRequest
            {
                Data = Kinetic.SmartControl.SetResistanceModeCommandData(fpScale)
            });
        }
    }
}
