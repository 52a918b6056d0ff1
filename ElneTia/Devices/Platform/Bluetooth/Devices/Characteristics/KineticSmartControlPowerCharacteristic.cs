/*
 * Forwards decoded SmartControl power notifications as speed, cadence and power updates. Decoding
 * needs the SystemId, so nothing is emitted until it is set, and payloads that fail to decode are
 * dropped without notice.
 */
using System;
using System.Linq;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class KineticSmartControlPowerCharacteristic : KineticCharacteristic
    {
        public override byte[] Uuid => new byte[] { 0xE9, 0x41, 0x02, 0x01, 0xB4, 0x34, 0x44, 0x6B, 0xB5, 0xCC, 0x36, 0x59, 0x2F, 0xC4, 0xC7, 0x24 }.Reverse().ToArray();
        public override byte[] ServiceUuid => ServiceUuids.KineticSmartControl;
        
        public override void HandleAttributeReceived(IAttribute attribute)
        {
            if (SystemId == null) return;
            try
            {
                var data = Kinetic.SmartControl.ProcessPowerData(attribute.Value, SystemId);
                SpeedUpdatedSubject.OnNext(data.speedKPH);
                // Cadence is rounded to the nearest integer with ties going to the even value, so
                // 90.5 becomes 90.
                CadenceUpdatedSubject.OnNext((int)Math.Round(data.cadenceRPM));
                PowerUpdatedSubject.OnNext(data.power);
            }
            catch (Exception)
            {
            }
        }
    }
}
