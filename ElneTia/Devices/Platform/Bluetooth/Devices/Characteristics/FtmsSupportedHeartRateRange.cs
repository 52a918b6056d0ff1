/*
 * Decodes the supported heart-rate range into three observables: minimum, maximum and minimum
 * increment, one byte each in that order. The value must be exactly 3 bytes long. Any other
 * length, or a null attribute or value, throws before anything is published. Each subject is a
 * BehaviorSubject seeded with null, so subscribers get null until a read succeeds and the latest
 * range afterwards.
 */
using System;
using System.Reactive.Subjects;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class FtmsSupportedHeartRateRange : IReadCharacteristic
    {
        private readonly ISubject<byte?> _minimumHeartRateSubject = new BehaviorSubject<byte?>(null);
        private readonly ISubject<byte?> _maximumHeartRateSubject = new BehaviorSubject<byte?>(null);
        private readonly ISubject<byte?> _minimumIncrementSubject = new BehaviorSubject<byte?>(null);

        public byte[] Uuid => CharacteristicUuids.SupportedHeartRateRange;
        public byte[] ServiceUuid => ServiceUuids.Ftms;
        public bool IsOptional => true;

        public IObservable<byte?> MinimumHeartRateChanged => _minimumHeartRateSubject;
        public IObservable<byte?> MaximumHeartRateChanged => _maximumHeartRateSubject;
        public IObservable<byte?> MinimumIncrementChanged => _minimumIncrementSubject;

        public void HandleAttributeReceived(IAttribute attribute)
        {
            if (attribute == null) throw new ArgumentNullException(nameof(attribute));
            if (attribute.Value == null) throw new ArgumentNullException(nameof(attribute.Value));
            if (attribute.Value.Length != 3) throw new ArgumentException(nameof(attribute.Value));

            this.HandleByteAttributeValue(attribute.Value, 0, _minimumHeartRateSubject);
            this.HandleByteAttributeValue(attribute.Value, 1, _maximumHeartRateSubject);
            this.HandleByteAttributeValue(attribute.Value, 2, _minimumIncrementSubject);
        }

        /// <summary>
        /// Does nothing, so the last range read stays published after the device becomes
        /// unavailable.
        /// </summary>
        public virtual void SetUnavailable()
        {
        }
    }
}
