// Stand-in for Windows.Devices.Bluetooth.Advertisement (WinRT, not served for this target). Only the
// types and members ElneTia.Devices.Windows calls; there is no radio: creating a watcher or calling
// any member throws PlatformNotSupportedException.
using System;
using System.Collections.Generic;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.Advertisement
{
    public enum BluetoothLEScanningMode
    {
        Passive,
        Active
    }

    public enum BluetoothLEAdvertisementWatcherStatus
    {
        Created,
        Started,
        Stopping,
        Stopped,
        Aborted
    }

    public enum BluetoothLEAdvertisementType
    {
        ConnectableUndirected,
        ConnectableDirected,
        ScannableUndirected,
        NonConnectableUndirected,
        ScanResponse
    }

    public sealed class BluetoothLEAdvertisementWatcher
    {
        public BluetoothLEAdvertisementWatcher() => throw WinRT.NotSupported();

        public BluetoothLEScanningMode ScanningMode { get => throw WinRT.NotSupported(); set => throw WinRT.NotSupported(); }
        public BluetoothSignalStrengthFilter SignalStrengthFilter { get => throw WinRT.NotSupported(); set => throw WinRT.NotSupported(); }
        public BluetoothLEAdvertisementWatcherStatus Status => throw WinRT.NotSupported();
        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementReceivedEventArgs> Received { add => throw WinRT.NotSupported(); remove => throw WinRT.NotSupported(); }
        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementWatcherStoppedEventArgs> Stopped { add => throw WinRT.NotSupported(); remove => throw WinRT.NotSupported(); }

        public void Start() => throw WinRT.NotSupported();
        public void Stop() => throw WinRT.NotSupported();
    }

    public sealed class BluetoothLEAdvertisementWatcherStoppedEventArgs
    {
        private BluetoothLEAdvertisementWatcherStoppedEventArgs() { }

        public BluetoothError Error => throw WinRT.NotSupported();
    }

    public sealed class BluetoothLEAdvertisementReceivedEventArgs
    {
        private BluetoothLEAdvertisementReceivedEventArgs() { }

        public ulong BluetoothAddress => throw WinRT.NotSupported();
        public BluetoothLEAdvertisement Advertisement => throw WinRT.NotSupported();
        public short RawSignalStrengthInDBm => throw WinRT.NotSupported();
        public DateTimeOffset Timestamp => throw WinRT.NotSupported();
        public BluetoothLEAdvertisementType AdvertisementType => throw WinRT.NotSupported();
    }

    public sealed class BluetoothLEAdvertisement
    {
        /// <summary>
        /// Private here, so no advertisement can be built. The WinRT class has a public
        /// constructor, so an advertisement can be made and filled in for publishing.
        /// </summary>
        private BluetoothLEAdvertisement() { }

        public string LocalName => throw WinRT.NotSupported();
        public IList<BluetoothLEAdvertisementDataSection> DataSections => throw WinRT.NotSupported();
        public IList<BluetoothLEManufacturerData> ManufacturerData => throw WinRT.NotSupported();
        public IList<Guid> ServiceUuids => throw WinRT.NotSupported();
    }

    public sealed class BluetoothLEAdvertisementDataSection
    {
        private BluetoothLEAdvertisementDataSection() { }

        public byte DataType => throw WinRT.NotSupported();
        public IBuffer Data => throw WinRT.NotSupported();
    }

    public sealed class BluetoothLEManufacturerData
    {
        /// <summary>
        /// Private here. WinRT's BluetoothLEManufacturerData has public constructors, including one
        /// taking a company id and a data buffer.
        /// </summary>
        private BluetoothLEManufacturerData() { }

        public ushort CompanyId => throw WinRT.NotSupported();
        public IBuffer Data => throw WinRT.NotSupported();
    }
}
