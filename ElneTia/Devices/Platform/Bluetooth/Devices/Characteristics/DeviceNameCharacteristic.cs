/*
 * Decodes the value of a characteristic that is read once as a UTF-8 name and replays it. The
 * one-slot ReplaySubject hands the latest name, or null, to subscribers that arrive after the
 * read.
 */
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using System;
using System.Linq;
using System.Reactive.Subjects;
using System.Text;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class DeviceNameCharacteristic : IReadCharacteristic
    {
        private readonly ISubject<string> _deviceNameReceivedSubject = new ReplaySubject<string>(1);
        public IObservable<string> DeviceNameReceived => _deviceNameReceivedSubject;

        /// <summary>
        /// Reversed to { 0x00, 0x2A }, so the low byte comes first.
        /// </summary>
        public byte[] Uuid => new byte[] { 0x2A, 0x00 }.Reverse().ToArray();
        public byte[] ServiceUuid => ServiceUuids.GenericAccessService;

        public void HandleAttributeReceived(IAttribute attribute)
        {
            string deviceName = null;
            // A null Value throws inside the try, so subscribers then get null, the same as from
            // SetUnavailable.
            try
            {
                deviceName = Encoding.UTF8.GetString(attribute.Value, 0, attribute.Value.Length);
            }
            catch (Exception)
            {
            }

            _deviceNameReceivedSubject.OnNext(deviceName);
        }

        public bool IsOptional => true;

        public void SetUnavailable()
        {
            _deviceNameReceivedSubject.OnNext(null);
        }
    }
}
