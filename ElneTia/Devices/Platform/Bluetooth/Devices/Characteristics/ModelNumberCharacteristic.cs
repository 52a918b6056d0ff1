/*
 * Reads the Device Information model number as UTF-8 text and publishes it on a one-item replay
 * subject, so a subscriber joining later still receives the latest value.
 */
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using System;
using System.Linq;
using System.Reactive.Subjects;
using System.Text;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class ModelNumberCharacteristic : IReadCharacteristic
    {
        private readonly ISubject<string> _modelNumberReceivedSubject = new ReplaySubject<string>(1);
        public IObservable<string> ModelNumberReceived => _modelNumberReceivedSubject;

        public byte[] Uuid => new byte[] { 0x2A, 0x24 }.Reverse().ToArray();
        public byte[] ServiceUuid => ServiceUuids.DeviceInformation;

        public void HandleAttributeReceived(IAttribute attribute)
        {
            // Left null when reading the bytes throws, which makes a failed read look the same to
            // subscribers as SetUnavailable.
            string modelNumber = null;
            try
            {
                modelNumber = Encoding.UTF8.GetString(attribute.Value, 0, attribute.Value.Length);
            }
            catch (Exception)
            {
            }

            _modelNumberReceivedSubject.OnNext(modelNumber);
        }

        public bool IsOptional => true;

        public void SetUnavailable()
        {
            _modelNumberReceivedSubject.OnNext(null);
        }
    }
}
