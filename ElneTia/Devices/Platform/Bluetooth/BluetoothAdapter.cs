/*
 * Turns advertising events from the hardware connector into device objects and reports them
 * through two observables. On the first usable advertisement for an ID, a factory chosen by
 * DeviceFactoryPicker builds the device. The device is then registered with the connector, stored
 * in the discovered map and published on DeviceDiscovered. When the connector reports that ID
 * lost, the device moves to the lost map and is published on DeviceLost. A later advertisement for
 * that ID moves it back and republishes the same object instead of building a new one.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.HAL.Bluetooth.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using Newtonsoft.Json;
using System.Reactive.Linq;

namespace ElneTia.Devices.Platform.Bluetooth
{
    public class BluetoothAdapter : IBluetoothAdapter
    {
        private readonly DeviceService _deviceService;
        private readonly IBluetoothHardwareConnector _bluetoothHardwareConnector;
        private readonly IList<IBluetoothDeviceFactory> _factories;
        private readonly ISubject<AbstractBluetoothDevice> _deviceDiscovered = new Subject<AbstractBluetoothDevice>();
        private readonly ISubject<AbstractBluetoothDevice> _deviceLost = new Subject<AbstractBluetoothDevice>();
        /// <summary>
        /// Devices currently advertising, keyed by ID; Add throws if the ID is already present.
        /// </summary>
        private readonly IDictionary<string, AbstractBluetoothDevice> _discoveredDevices = new Dictionary<string, AbstractBluetoothDevice>();
        /// <summary>
        /// Devices whose advertising stopped, kept so that a reappearing ID gets its existing
        /// object back.
        /// </summary>
        private readonly IDictionary<string, AbstractBluetoothDevice> _lostDevices = new Dictionary<string, AbstractBluetoothDevice>();

        public BluetoothAdapter(DeviceService deviceService, IBluetoothHardwareConnector bluetoothHardwareConnector, IList<IBluetoothDeviceFactory> factories)
        {
            _deviceService = deviceService;
            _bluetoothHardwareConnector = bluetoothHardwareConnector;
            _factories = factories;

            State = AdapterState.StandBy;
            // Both handlers are attached once, here, so every advertisement the connector emits
            // reaches this adapter whatever State holds.
            _bluetoothHardwareConnector.AdvertisingDataReady.Subscribe(OnAdvertisingDataReady);
            _bluetoothHardwareConnector.AdvertisingDataLost.Subscribe(OnAdvertisingDataLost);
        }

        /// <summary>
        /// StandBy through FindingServices take 0 to 3 and Listening is 6; any code that stores or
        /// casts the number relies on these values.
        /// </summary>
        public enum AdapterState
        {
            StandBy,
            Scanning,
            Connecting,
            FindingServices,
            Listening = 6
        }

        public AdapterState State { get; set; }

        public IObservable<AbstractBluetoothDevice> DeviceDiscovered => _deviceDiscovered;

        public IObservable<AbstractBluetoothDevice> DeviceLost => _deviceLost;

        public void ConnectDevice(AbstractBluetoothDevice device)
        {
            _bluetoothHardwareConnector.ConnectDevice(device);
        }

        public bool DisconnectDevice(AbstractBluetoothDevice device)
        {
            return _bluetoothHardwareConnector.DisconnectDevice(device);
        }

        public void StartDiscovery()
        {
            // State is set before the connector call, so it reads Scanning even if StartDiscovery
            // throws.
            State = AdapterState.Scanning;
            _bluetoothHardwareConnector.StartDiscovery();
        }

        private void OnAdvertisingDataReady(AdvertisingData ad)
        {
            // A lost device coming back is revived before anything else, so it keeps its object.
            // The locks are taken as _lostDevices then _discoveredDevices, the same order as in
            // OnAdvertisingDataLost.
            lock (_lostDevices)
            {
                if (_lostDevices.ContainsKey(ad.Id))
                {
                    var device = _lostDevices[ad.Id];
                    _lostDevices.Remove(ad.Id);
                    lock (_discoveredDevices)
                    {
                        _discoveredDevices.Add(device.Id, device);
                    }
                    // Raised while the _lostDevices lock is still held.
                    _deviceDiscovered.OnNext(device);
                    return;
                }
            }

            // HaveCreatedDevice is set on the data object before creation, so a repeat call with
            // the same object returns here. A new data object for the same ID is not stopped by
            // this check.
            if (ad.HaveCreatedDevice)
            {
                return;
            }

            var factory = DeviceFactoryPicker.SelectDeviceFactory(_factories, ad);
            // When no factory matches, the flag stays unset, so a later advertisement for this ID
            // is tried again.
            if (factory == null)
            {
                return;
            }

            ad.HaveCreatedDevice = true;
            LogAdvertisingData(ad);

            // The advertisement ID is passed as the device ID. The maps are filled with device.Id
            // but searched with ad.Id, so the two must match.
            var createdDevice = factory.Create(ad.Id, ad, _deviceService, this);
            // Seeds the new device with the signal strength from the advertisement that created
            // it.
            createdDevice.NotifyRssiDataReceived(ad.Rssi);
            _bluetoothHardwareConnector.RegisterDevice(createdDevice);

            lock (_discoveredDevices)
            {
                _discoveredDevices.Add(createdDevice.Id, createdDevice);
            }
            _deviceDiscovered.OnNext(createdDevice);
        }

        private void LogAdvertisingData(AdvertisingData ad)
        {
            try
            {
                // Any exception from serializing or logging is swallowed, so a logging problem
                // never stops device creation.
                TrackingLastFileLogger.Log($"Creating device using advertisingData: {JsonConvert.SerializeObject(ad)}", nameof(BluetoothAdapter));
            }
            catch
            {
            }
        }

        private void OnAdvertisingDataLost(AdvertisingData ad)
        {
            // Takes _lostDevices then _discoveredDevices, matching OnAdvertisingDataReady. The
            // inner lock on _lostDevices re-enters a lock this thread already holds, which Monitor
            // allows.
            lock (_lostDevices)
            lock (_discoveredDevices)
            {
                // An ID that was never discovered, or is already lost, is ignored.
                if (!_discoveredDevices.ContainsKey(ad.Id))
                {
                    return;
                }
                var device = _discoveredDevices[ad.Id];
                _discoveredDevices.Remove(ad.Id);
                lock (_lostDevices)
                {
                    _lostDevices.Add(device.Id, device);
                }
                // Raised with both locks held, so a handler that waits on another thread using
                // either map stalls this path.
                _deviceLost.OnNext(device);
            }
        }
    }
}
