/*
 * Reads the Device Information manufacturer name as UTF-8 text and publishes it on a one-item
 * replay subject, so a subscriber joining later still receives the latest value.
 */
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using System;
using System.Linq;
using System.Reactive.Subjects;
using System.Text;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class ManufacturerNameCharacteristic : IReadCharacteristic
    {
        private readonly ISubject<string> _manufacturerReceivedSubject = new ReplaySubject<string>(1);
        public IObservable<string> ManufacturerReceived => _manufacturerReceivedSubject;

        public byte[] Uuid => new byte[] { 0x2A, 0x29 }.Reverse().ToArray();
        public byte[] ServiceUuid => ServiceUuids.DeviceInformation;

        public void HandleAttributeReceived(IAttribute attribute)
        {
            // Stays null if decoding throws, for example on a null value, so subscribers see null
            // just as they do when the characteristic is unavailable.
            string manufacturer = null;
            try
            {
                manufacturer = Encoding.UTF8.GetString(attribute.Value, 0, attribute.Value.Length);
            }
            catch (Exception)
            {
            }

            _manufacturerReceivedSubject.OnNext(manufacturer);
        }

        public bool IsOptional => true;

        public void SetUnavailable()
        {
            _manufacturerReceivedSubject.OnNext(null);
        }
    }
}
