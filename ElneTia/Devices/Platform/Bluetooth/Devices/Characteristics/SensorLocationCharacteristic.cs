/*
 * Reads the Cycling Power sensor location by casting the first byte of the value straight to
 * SensorLocation. An unavailable characteristic is reported by emitting this instance on
 * CharacteristicUnavailable instead of a value.
 */
using System;
using System.Reactive.Subjects;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class SensorLocationCharacteristic : IReadCharacteristic
    {
        public byte[] Uuid => CharacteristicUuids.SensorLocation;
        public byte[] ServiceUuid => ServiceUuids.CyclingPower;

        private readonly ISubject<ICharacteristic> _characteristicUnavailable =
            new Subject<ICharacteristic>();

        public IObservable<ICharacteristic> CharacteristicUnavailable => _characteristicUnavailable;
        
        /// <summary>
        /// A plain subject, so only subscribers attached at the moment a location arrives receive
        /// it.
        /// </summary>
        private readonly ISubject<SensorLocation> _sensorLocationReceivedSubject =
            new Subject<SensorLocation>();
        public IObservable<SensorLocation> SensorLocationReceived => _sensorLocationReceivedSubject;

        public void HandleAttributeReceived(IAttribute attribute)
        {
            // A null or empty value emits nothing, and any bytes after the first are ignored.
            if (attribute.Value != null && attribute.Value.Length > 0)
            {
                _sensorLocationReceivedSubject.OnNext((SensorLocation)attribute.Value[0]);
            }
        }

        public bool IsOptional { get; } = true;

        public void SetUnavailable()
        {
            _characteristicUnavailable.OnNext(this);
        }
    }
}
