// Stand-in for Windows.Devices.Bluetooth.GenericAttributeProfile (WinRT GATT, not served for this
// target). Only the types and members ElneTia.Devices.Windows calls; every call throws
// PlatformNotSupportedException.
using System;
using System.Collections.Generic;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus
    {
        Success,
        Unreachable,
        ProtocolError,
        AccessDenied
    }

    public enum GattSessionStatus
    {
        Closed,
        Active
    }

    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        None = 0,
        Notify = 1,
        Indicate = 2
    }

    /// <summary>
    /// Not IDisposable here, unlike the WinRT session, which can be closed and disposed.
    /// </summary>
    public sealed class GattSession
    {
        private GattSession() { }

        public GattSessionStatus SessionStatus => throw WinRT.NotSupported();
    }

    public sealed class GattDeviceServicesResult
    {
        private GattDeviceServicesResult() { }

        public GattCommunicationStatus Status => throw WinRT.NotSupported();
        public byte? ProtocolError => throw WinRT.NotSupported();
        public IReadOnlyList<GattDeviceService> Services => throw WinRT.NotSupported();
    }

    public sealed class GattCharacteristicsResult
    {
        private GattCharacteristicsResult() { }

        public GattCommunicationStatus Status => throw WinRT.NotSupported();
        public IReadOnlyList<GattCharacteristic> Characteristics => throw WinRT.NotSupported();
    }

    public sealed class GattReadResult
    {
        private GattReadResult() { }

        public GattCommunicationStatus Status => throw WinRT.NotSupported();
        public byte? ProtocolError => throw WinRT.NotSupported();
        public IBuffer Value => throw WinRT.NotSupported();
    }

    public sealed class GattDeviceService : IDisposable
    {
        private GattDeviceService() { }

        public Guid Uuid => throw WinRT.NotSupported();
        public GattSession Session => throw WinRT.NotSupported();

        public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsAsync() => throw WinRT.NotSupported();
        /// <summary>
        /// Throws even on Dispose, where disposing a WinRT service closes it without error.
        /// </summary>
        public void Dispose() => throw WinRT.NotSupported();
    }

    public sealed class GattCharacteristic
    {
        private GattCharacteristic() { }

        public Guid Uuid => throw WinRT.NotSupported();
        public GattDeviceService Service => throw WinRT.NotSupported();
        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged { add => throw WinRT.NotSupported(); remove => throw WinRT.NotSupported(); }

        public IAsyncOperation<GattReadResult> ReadValueAsync() => throw WinRT.NotSupported();
        public IAsyncOperation<GattCommunicationStatus> WriteValueAsync(IBuffer value) => throw WinRT.NotSupported();
        public IAsyncOperation<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue) => throw WinRT.NotSupported();
    }

    public sealed class GattValueChangedEventArgs
    {
        private GattValueChangedEventArgs() { }

        public IBuffer CharacteristicValue => throw WinRT.NotSupported();
    }
}
