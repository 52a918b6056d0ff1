/*
 * Exposes a battery level characteristic as observables: each received attribute yields its first
 * byte as the level. While a device is connected, a timer on the shared event-looper scheduler
 * fires ReadRequested every 300 seconds so the owner can issue a read. OnDeviceConnected and
 * OnDeviceDisconnected work as a pair, and the timer field is the only state that links them.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class BatteryLevel : IReadCharacteristic, INeedsNotifications, IPollingReadCharacteristic
    {
        public static readonly int PollingIntervalSeconds = 300;

        public byte[] Uuid => CharacteristicUuids.BatteryLevel;
        public byte[] ServiceUuid => ServiceUuids.Battery;

        private readonly ISubject<ICharacteristic> _characteristicUnavailable = new Subject<ICharacteristic>();
        public IObservable<ICharacteristic> CharacteristicUnavailable => _characteristicUnavailable;

        private readonly ISubject<int> _batteryLevelReceivedSubject = new Subject<int>();
        public IObservable<int> BatteryLevelReceived => _batteryLevelReceivedSubject;

        private readonly ISubject<Unit> _readRequestedSubject = new Subject<Unit>();
        public IObservable<Unit> ReadRequested => _readRequestedSubject;

        public void HandleAttributeReceived(IAttribute attribute)
        {
            // A null value is dropped without a notification; otherwise only byte 0 is used,
            // widened to int, so levels run from 0 to 255.
            if (attribute.Value != null)
                _batteryLevelReceivedSubject.OnNext(attribute.Value[0]);
        }

        public bool IsOptional => true;

        public void SetUnavailable()
        {
            _characteristicUnavailable.OnNext(this);
        }

        private Timer _batteryLevelPollingTimer;
        public void OnDeviceConnected(IDeviceScheduler deviceScheduler)
        {
            // Repeated connect calls without a disconnect in between keep the existing timer
            // rather than starting a second one.
            if (_batteryLevelPollingTimer != null) return;

            _batteryLevelPollingTimer = new Timer(
                deviceScheduler.GetSharedEventLooperScheduler(),
                _ => _readRequestedSubject.OnNext(Unit.Default),
                TimeSpan.FromSeconds(PollingIntervalSeconds),
                TimeSpan.FromSeconds(PollingIntervalSeconds));
            _batteryLevelPollingTimer.Start();
        }

        public void OnDeviceDisconnected()
        {
            // Disposing and clearing the field lets the next OnDeviceConnected create a fresh
            // timer, and calling this when no timer exists does nothing.
            _batteryLevelPollingTimer?.Dispose();
            _batteryLevelPollingTimer = null;
        }
    }
}
