/*
 * Publishes the raw Device Information system ID bytes exactly as received, including a null
 * value, on a plain subject, so only subscribers present at that moment see them. The
 * characteristic is not optional, and SetUnavailable emits nothing.
 */
using System;
using System.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class SystemId : IReadCharacteristic
    {
        private readonly ISubject<byte[]> _systemIdReceivedSubject = new Subject<byte[]>();
        public IObservable<byte[]> SystemIdReceived => _systemIdReceivedSubject;

        public byte[] Uuid => new byte[] { 0x2A, 0x23 }.Reverse().ToArray();
        public byte[] ServiceUuid => ServiceUuids.DeviceInformation;

        public void HandleAttributeReceived(IAttribute attribute)
        {
            _systemIdReceivedSubject.OnNext(attribute.Value);
        }

        public bool IsOptional => false;

        public void SetUnavailable()
        {
        }
    }
}
