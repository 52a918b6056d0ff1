/*
 * Decodes the hardware revision from device information as UTF-8 text. It publishes the text on a
 * ReplaySubject of size 1, so late subscribers get the most recent revision. A decoding failure
 * and SetUnavailable both publish null, so subscribers cannot tell the two cases apart.
 */
using System;
using System.Linq;
using System.Reactive.Subjects;
using System.Text;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class HardwareRevisionCharacteristic : IReadCharacteristic
    {
        private readonly ISubject<string> _receivedSubject = new ReplaySubject<string>(1);

        public IObservable<string> CharacteristicReceived
        {
            get { return _receivedSubject; }
        }

        /// <summary>
        /// Reversing the two bytes gives 0x27 then 0x2A, the low-byte-first order that
        /// HeartRateMeasurement writes its Uuid in directly. A new array is built on every access.
        /// </summary>
        public byte[] Uuid => new byte[] {0x2A, 0x27}.Reverse().ToArray();
        public byte[] ServiceUuid => ServiceUuids.DeviceInformation;

        public void HandleAttributeReceived(IAttribute attribute)
        {
            string revision = null;
            // Any exception here, including one from a null attribute or null value, is swallowed,
            // and null is published instead.
            try
            {
                revision = Encoding.UTF8.GetString(attribute.Value, 0, attribute.Value.Length);
            }
            catch (Exception)
            {
            }

            _receivedSubject.OnNext(revision);
        }

        public bool IsOptional => true;

        public void SetUnavailable()
        {
            _receivedSubject.OnNext(null);
        }
    }
}
