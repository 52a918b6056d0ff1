/*
 * Reads data pages for a PowerBeamDevice. The payload is decrypted with the device number, then
 * speed and power are extracted and pushed through the device's speed and power subjects. Pages
 * for any other device type are ignored.
 */
using ElneTia.Devices.Client;
using ElneTia.Devices.Platform.ANT.Handlers;
using ElneTia.Devices.Platform.ANT.Util;

namespace ElneTia.Devices.Platform.ANT.Pages
{
    public class PowerBeamPageOneAndTwoHandler : IPageHandler
    {
        public bool CanHandle(AntResponse antResponse, byte pageNumber)
        {
            // Accepts every page number whose low two bits are 0 or 1, such as 0, 1, 4, 5 and 8.
            return ((pageNumber & 0x03) == 0) || ((pageNumber & 0x03) == 1);
        }

        public void Handle(AntResponse antResponse, byte[] dataPayload, AbstractAntNonAndroidDevice device)
        {
            var powerBeam = device as PowerBeamDevice;

            if (powerBeam == null)
            {
                return;
            }

            var decryptedMessage = PowerBeamEncryption.DecyptMessage(device.DeviceNumber, dataPayload);
            var speed = GetSpeed(decryptedMessage);
            var power = GetPower(decryptedMessage);

            powerBeam.SpeedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(powerBeam, speed));
            powerBeam.PowerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(powerBeam, power));
        }

        private double GetSpeed(byte[] data)
        {
            // A 12-bit value from the low nibble of byte 4 and byte 5, scaled by 0.036; a raw
            // value of 833 gives 29.988.
            return ((((data[4] & 0x0F) << 8) | data[5]) * 3600 / 100000.0);
        }

        private int GetPower(byte[] data)
        {
            // Same 12-bit layout from bytes 6 and 7, giving 0 to 4095.
            return ((data[6] & 0x0F) << 8) | data[7];
        }
    }
}
