using Windows.Devices.Enumeration;

namespace ElneTia.Devices.Windows.Bluetooth
{
    public partial class BluetoothHardwareConnector
    {
        /// <summary>
        /// Undoes StartDiscovery: unhooks the handlers it added, stops both watchers and any
        /// active scan, and clears the scanning flag so the master timer does not restart them.
        /// </summary>
        private void StopWatchers()
        {
            _isScanning = false;

            _deviceWatcher.Updated -= DeviceWatcher_Updated;
            _advertisementWatcher.Received -= AdvertisementWatcherReceivedData;
            _advertisementWatcher.Stopped -= AdvertisementWatcherStopped;

            lock (_sync)
            {
                _advertisementWatcher.Stop();
                _activeScanTimeout?.Stop();
                _activeScanTimeout = null;
            }

            // Stopping a watcher in any other state would throw.
            if (_deviceWatcher.Status == DeviceWatcherStatus.Started ||
                _deviceWatcher.Status == DeviceWatcherStatus.EnumerationCompleted)
            {
                _deviceWatcher.Stop();
            }
        }
    }
}
