/*
 * Stands in for the Bluetooth connector without touching any hardware. It logs "Loaded" when
 * constructed, and every operation does nothing. Availability stays false, and no advertising data
 * is ever emitted.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using ElneTia.Devices.HAL.Bluetooth;
using ElneTia.Devices.HAL.Bluetooth.Interfaces;
using ElneTia.Devices.Client;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Bluetooth;
using ElneTia.Interfaces;

namespace ElneTia.Devices.iOS.Bluetooth
{
    public class DummyBluetoothHardwareConnector : IBluetoothHardwareConnector
    {
        private readonly ISubject<bool> _isAvailable = new BehaviorSubject<bool>(false);
        private readonly ISubject<AdvertisingData> _advertisingData = new Subject<AdvertisingData>();

        public DummyBluetoothHardwareConnector(IFileLogger fileLogger)
        {
            var writer = new FileLogWriter(fileLogger, GetType());
            writer.WriteLine("Loaded");
        }
        
        public void OnOpenedDevicePage()
        {
        }
        
        public void Initialize()
        {
        }

        public void StartDiscovery()
        {
        }

        public void StopDiscovery()
        {
        }

        public void ConnectDevice(AbstractBluetoothDevice device)
        {
        }
        
        public bool DisconnectDevice(AbstractBluetoothDevice device)
        {
            // Reports false, since no device is ever disconnected here.
            return false;
        }

        public void RegisterDevice(AbstractBluetoothDevice device)
        {
        }

        public IObservable<bool> IsAvailable => _isAvailable;
        public IObservable<AdvertisingData> AdvertisingDataReady => _advertisingData;
        /// <summary>
        /// Ready and Lost return the same subject, and nothing calls OnNext on it, so neither
        /// stream emits.
        /// </summary>
        public IObservable<AdvertisingData> AdvertisingDataLost => _advertisingData;
    }
}
