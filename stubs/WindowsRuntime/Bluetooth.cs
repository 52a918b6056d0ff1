// Stand-in for Windows.Devices.Bluetooth (WinRT, not served for this target). Only the types and
// members ElneTia.Devices.Windows calls; no device can be had: every call throws
// PlatformNotSupportedException.
using System;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothConnectionStatus
    {
        Disconnected,
        Connected
    }

    public enum BluetoothCacheMode
    {
        Cached,
        Uncached
    }

    public enum BluetoothError
    {
        Success,
        RadioNotAvailable,
        ResourceInUse,
        DeviceNotConnected,
        OtherError,
        DisabledByPolicy,
        NotSupported,
        DisabledByUser,
        ConsentRequired,
        TransportNotSupported
    }

    public class BluetoothSignalStrengthFilter
    {
        public short? InRangeThresholdInDBm { get; set; }
        public short? OutOfRangeThresholdInDBm { get; set; }
        public TimeSpan? OutOfRangeTimeout { get; set; }
        public TimeSpan? SamplingInterval { get; set; }
    }

    public sealed class BluetoothLEDevice : IDisposable
    {
        private BluetoothLEDevice() { }

        public static IAsyncOperation<BluetoothLEDevice> FromIdAsync(string deviceId) => throw WinRT.NotSupported();
        public static IAsyncOperation<BluetoothLEDevice> FromBluetoothAddressAsync(ulong bluetoothAddress) => throw WinRT.NotSupported();
        public static string GetDeviceSelectorFromBluetoothAddress(ulong bluetoothAddress) => throw WinRT.NotSupported();

        public string Name => throw WinRT.NotSupported();
        public ulong BluetoothAddress => throw WinRT.NotSupported();
        public BluetoothConnectionStatus ConnectionStatus => throw WinRT.NotSupported();
        public event TypedEventHandler<BluetoothLEDevice, object> ConnectionStatusChanged { add => throw WinRT.NotSupported(); remove => throw WinRT.NotSupported(); }

        public IAsyncOperation<GattDeviceServicesResult> GetGattServicesAsync(BluetoothCacheMode cacheMode) => throw WinRT.NotSupported();
        /// <summary>
        /// Disposing throws here too. Dispose on a WinRT device closes it without error.
        /// </summary>
        public void Dispose() => throw WinRT.NotSupported();
    }
}
