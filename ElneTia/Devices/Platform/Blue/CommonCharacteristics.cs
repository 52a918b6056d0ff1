/*
 * Collects one shared set of standard BLE characteristic objects for battery level, device name,
 * manufacturer, model number, hardware revision and firmware revision. Get hands these same
 * instances out, and the Publish methods subscribe to them, so values those instances receive are
 * forwarded to the caller's subjects. LogDeviceInformationOnFirstConnection watches device state
 * and, on a Connected event, waits for one value from each of the five identity characteristics,
 * substituting "<timedOut>" for any that is late. It then writes a single log line and
 * unsubscribes for good.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Blue
{
    /// <summary>
    /// Default device characteristics commonly found across bluetooth-le devices. 
    /// 
    /// Used to standardize the reading of battery and device identification
    /// information in a compound device being built using multiple platform providers.
    /// </summary>
    public class CommonCharacteristics
    {
        /// <summary>
        /// Created once per instance; every method below reads from these same objects, so they
        /// must be the ones that actually receive data.
        /// </summary>
        private readonly BatteryLevel _batteryLevelCharacteristic = new BatteryLevel();
        private readonly DeviceNameCharacteristic _deviceNameCharacteristic = new DeviceNameCharacteristic();
        private readonly ManufacturerNameCharacteristic _manufacturerNameCharacteristic = new ManufacturerNameCharacteristic();
        private readonly ModelNumberCharacteristic _modelNumberCharacteristic = new ModelNumberCharacteristic();
        private readonly HardwareRevisionCharacteristic _hardwareRevisionCharacteristic = new HardwareRevisionCharacteristic();
        private readonly FirmwareRevisionCharacteristic _firmwareRevisionCharacteristic = new FirmwareRevisionCharacteristic();

        public IEnumerable<ICharacteristic> Get()
        {
            // A new array is built on each call, but it always holds the same six field instances
            // in this order.
            return new ICharacteristic[]
            {
                _batteryLevelCharacteristic,
                _deviceNameCharacteristic,
                _manufacturerNameCharacteristic,
                _modelNumberCharacteristic,
                _hardwareRevisionCharacteristic,
                _firmwareRevisionCharacteristic
            };
        }

        /// <summary>
        /// Each call adds two more subscriptions, so calling it twice sends every value to the
        /// target twice.
        /// </summary>
        public void PublishBatteryLevelTo(ISubject<double?> target)
        {
            // An unavailable characteristic is reported as null rather than as a level of 0.
            _batteryLevelCharacteristic.CharacteristicUnavailable.Subscribe(_ => target.OnNext(null));
            // Scales the raw level to a fraction, for example 85 becomes 0.85.
            _batteryLevelCharacteristic.BatteryLevelReceived.Subscribe(l => target.OnNext(l / 100.0));
        }

        public void PublishManufacturerTo(ISubject<String> manufacturerNameSubject)
        {
            // Subscribing the subject itself forwards OnError and OnCompleted as well as values,
            // so the subject completes when this source does.
            _manufacturerNameCharacteristic.ManufacturerReceived.Subscribe(manufacturerNameSubject);
        }

        public void PublishHardwareVersionTo(ISubject<string> hardwareVersionSubject)
        {
            _hardwareRevisionCharacteristic.CharacteristicReceived.Subscribe(hardwareVersionSubject);
        }

        public void PublishSoftwareVersionTo(ISubject<string> softwareVersionSubject)
        {
            _firmwareRevisionCharacteristic.CharacteristicReceived.Subscribe(softwareVersionSubject);
        }

        public void LogDeviceInformationOnFirstConnection(
            IObservable<Client.Interfaces.IDevice> deviceStateChanged,
            int timeoutInSeconds,
            String logCategory,
            Func<string> devicePrivateLogStringFactory)
        {
            // Both handles are captured by the lambdas below, which dispose them and set them to
            // null. The outer one ends the whole watch; the inner one ends a single pending read
            // of the five values.
            IDisposable logDeviceIdentifiersOnce = null;
            IDisposable listeningOnceWhileConnected = null;

            logDeviceIdentifiersOnce = deviceStateChanged.Subscribe(d =>
            {
                // Any state change drops a read still in progress, so leaving Connected before all
                // five values arrive cancels it. The next Connected event then starts over with
                // fresh timeouts.
                listeningOnceWhileConnected?.Dispose();  // only log once, when device first connects, not every couple of minutes
                listeningOnceWhileConnected = null;

                if (d.State != Client.Interfaces.DeviceState.Connected)
                {
                    return;
                }

                // if you request a characteristic which doesn't exist, the observable will just time out, giving a placeholder value. 
                var modelNumber = _modelNumberCharacteristic.ModelNumberReceived.Timeout(TimeSpan.FromSeconds(timeoutInSeconds), new[] { "<timedOut>" }.ToObservable()).FirstAsync();
                // Each source is limited to its first value. Timeout starts when CombineLatest
                // subscribes, so with timeoutInSeconds 5, a value that has not arrived 5 s after
                // the Connected event is logged as "<timedOut>".
                var deviceName = _deviceNameCharacteristic.DeviceNameReceived.Timeout(TimeSpan.FromSeconds(timeoutInSeconds), new[] { "<timedOut>" }.ToObservable()).FirstAsync();
                var manufacturer = _manufacturerNameCharacteristic.ManufacturerReceived.Timeout(TimeSpan.FromSeconds(timeoutInSeconds), new[] { "<timedOut>" }.ToObservable()).FirstAsync();
                var hardware = _hardwareRevisionCharacteristic.CharacteristicReceived.Timeout(TimeSpan.FromSeconds(timeoutInSeconds), new[] { "<timedOut>" }.ToObservable()).FirstAsync();
                var firmware = _firmwareRevisionCharacteristic.CharacteristicReceived.Timeout(TimeSpan.FromSeconds(timeoutInSeconds), new[] { "<timedOut>" }.ToObservable()).FirstAsync();

                // CombineLatest emits only after all five one-value sources have produced
                // something, so this logs exactly once per completed read.
                listeningOnceWhileConnected = manufacturer.CombineLatest(deviceName, modelNumber, hardware, firmware,
                    (manufacturerName, deviceName, modelNumber, hardware, firmware) => $"manufacturerName:{manufacturerName}, deviceName: {deviceName}, modelNumber: {modelNumber}, hardwareRevision: {hardware}, firmwareRevision: {firmware}")
                    .Subscribe(endString =>
                    {
                        // The factory is invoked only now, at log time, not when this method is
                        // called.
                        TrackingLastFileLogger.Log(
                            $@"observed device identity, id:{d.Id}, friendlyId:{d.FriendlyId} name:{d.Name}, network: {d.Network}, type:{d.GetType().Name}, {devicePrivateLogStringFactory()}, {endString}.",
                            logCategory);
                        // Disposing the state subscription stops later Connected events from
                        // logging again.
                        logDeviceIdentifiersOnce?.Dispose();  // done, so clean up
                        logDeviceIdentifiersOnce = null;

                        listeningOnceWhileConnected?.Dispose();
                        listeningOnceWhileConnected = null;
                    });
            });
        }
    }
}
