/*
 * Decodes the supported speed range into three unsigned 16-bit values: minimum speed, maximum
 * speed and minimum increment. Each is published on a BehaviorSubject that starts at null and then
 * replays the latest value it has read.
 */
using System;
using System.Reactive.Subjects;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class FtmsSupportedSpeedRange : IReadCharacteristic
    {
        private readonly ISubject<ushort?> _minimumSpeedSubject = new BehaviorSubject<ushort?>(null);
        private readonly ISubject<ushort?> _maximumSpeedSubject = new BehaviorSubject<ushort?>(null);
        private readonly ISubject<ushort?> _minimumIncrementSubject = new BehaviorSubject<ushort?>(null);

        public byte[] Uuid => CharacteristicUuids.SupportedSpeedRange;
        public byte[] ServiceUuid => ServiceUuids.Ftms;
        public bool IsOptional => true;

        public IObservable<ushort?> MinimumSpeedChanged => _minimumSpeedSubject;
        public IObservable<ushort?> MaximumSpeedChanged => _maximumSpeedSubject;
        public IObservable<ushort?> MinimumIncrementChanged => _minimumIncrementSubject;

        public void HandleAttributeReceived(IAttribute attribute)
        {
            if (attribute == null) throw new ArgumentNullException(nameof(attribute));
            if (attribute.Value == null) throw new ArgumentNullException(nameof(attribute.Value));
            // The value must be exactly 6 bytes. Shorter, longer or null input throws before any
            // value is published.
            if (attribute.Value.Length != 6) throw new ArgumentException(nameof(attribute.Value));

            this.HandleUshortAttributeValue(attribute.Value, 0, _minimumSpeedSubject);
            this.HandleUshortAttributeValue(attribute.Value, 2, _maximumSpeedSubject);
            // The increment is read at offset 4. For example, the bytes 0x0A 0x00 give 10 on a
            // little-endian host; no scaling is applied.
            this.HandleUshortAttributeValue(attribute.Value, 4, _minimumIncrementSubject);
        }

        public virtual void SetUnavailable()
        {
        }
    }
}
