/*
 * Decodes the supported resistance-level range. Minimum and maximum are signed 16-bit values and
 * the minimum increment is unsigned 16-bit. Each goes on a BehaviorSubject seeded with null, so
 * new subscribers get the latest range, or null if nothing has been read yet.
 */
using System;
using System.Reactive.Subjects;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class FtmsSupportedResistanceLevelRange : IReadCharacteristic
    {
        private readonly ISubject<short?> _minimumResistanceLevelSubject = new BehaviorSubject<short?>(null);
        private readonly ISubject<short?> _maximumResistanceLevelSubject = new BehaviorSubject<short?>(null);
        private readonly ISubject<ushort?> _minimumIncrementSubject = new BehaviorSubject<ushort?>(null);

        public byte[] Uuid => CharacteristicUuids.SupportedResistanceLevelRange;
        public byte[] ServiceUuid => ServiceUuids.Ftms;
        public bool IsOptional => true;

        public IObservable<short?> MinimumResistanceLevelChanged => _minimumResistanceLevelSubject;
        public IObservable<short?> MaximumResistanceLevelChanged => _maximumResistanceLevelSubject;
        public IObservable<ushort?> MinimumIncrementChanged => _minimumIncrementSubject;

        public void HandleAttributeReceived(IAttribute attribute)
        {
            if (attribute == null) throw new ArgumentNullException(nameof(attribute));
            if (attribute.Value == null) throw new ArgumentNullException(nameof(attribute.Value));
            // Exactly 6 bytes at fixed offsets 0, 2 and 4. A null attribute, null value or wrong
            // length throws before any subject is updated.
            if (attribute.Value.Length != 6) throw new ArgumentException(nameof(attribute.Value));

            // The values are raw integers in the host's byte order. For example, the bytes 0x64
            // 0x00 give a minimum of 100 on a little-endian host.
            this.HandleShortAttributeValue(attribute.Value, 0, _minimumResistanceLevelSubject);
            this.HandleShortAttributeValue(attribute.Value, 2, _maximumResistanceLevelSubject);
            this.HandleUshortAttributeValue(attribute.Value, 4, _minimumIncrementSubject);
        }

        /// <summary>
        /// Does nothing, so the last range read stays published.
        /// </summary>
        public virtual void SetUnavailable()
        {
        }
    }
}
