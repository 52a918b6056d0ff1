/*
 * Decodes the supported power range. Minimum and maximum power are signed 16-bit values and the
 * minimum increment is unsigned 16-bit; each is published on its own null-seeded BehaviorSubject,
 * which replays its latest value.
 */
using System;
using System.Reactive.Subjects;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class FtmsSupportedPowerRange : IReadCharacteristic
    {
        private readonly ISubject<short?> _minimumPowerSubject = new BehaviorSubject<short?>(null);
        private readonly ISubject<short?> _maximumPowerSubject = new BehaviorSubject<short?>(null);
        private readonly ISubject<ushort?> _minimumIncrementSubject = new BehaviorSubject<ushort?>(null);

        public byte[] Uuid => CharacteristicUuids.SupportedPowerRange;
        public byte[] ServiceUuid => ServiceUuids.Ftms;
        public bool IsOptional => true;

        public IObservable<short?> MinimumPowerChanged => _minimumPowerSubject;
        public IObservable<short?> MaximumPowerChanged => _maximumPowerSubject;
        public IObservable<ushort?> MinimumIncrementChanged => _minimumIncrementSubject;

        public void HandleAttributeReceived(IAttribute attribute)
        {
            if (attribute == null) throw new ArgumentNullException(nameof(attribute));
            if (attribute.Value == null) throw new ArgumentNullException(nameof(attribute.Value));
            // The value must be exactly 6 bytes: minimum at offset 0, maximum at 2, increment at
            // 4. Any other length throws before anything is published.
            if (attribute.Value.Length != 6) throw new ArgumentException(nameof(attribute.Value));

            // BitConverter reads in the host's byte order. For example, the bytes 0x38 0xFF give
            // -200 on a little-endian host.
            this.HandleShortAttributeValue(attribute.Value, 0, _minimumPowerSubject);
            this.HandleShortAttributeValue(attribute.Value, 2, _maximumPowerSubject);
            this.HandleUshortAttributeValue(attribute.Value, 4, _minimumIncrementSubject);
        }

        /// <summary>
        /// Empty, so the last power range stays visible to subscribers.
        /// </summary>
        public virtual void SetUnavailable()
        {
        }
    }
}
