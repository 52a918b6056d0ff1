// Stand-in for Windows.Devices.Enumeration (WinRT, not served for this target). Only the types and
// members ElneTia.Devices.Windows calls; every call throws PlatformNotSupportedException.
using System.Collections.Generic;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind
    {
        Unknown,
        DeviceInterface,
        DeviceContainer,
        Device,
        DeviceInterfaceClass,
        AssociationEndpoint,
        AssociationEndpointContainer,
        AssociationEndpointService
    }

    public enum DeviceWatcherStatus
    {
        Created,
        Started,
        EnumerationCompleted,
        Stopping,
        Stopped,
        Aborted
    }

    /// <summary>
    /// Static here with only CreateWatcher, so no DeviceInformation instance exists. In WinRT it is
    /// a sealed class whose instances describe the devices found.
    /// </summary>
    public static class DeviceInformation
    {
        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind) => throw WinRT.NotSupported();
    }

    public sealed class DeviceInformationUpdate
    {
        private DeviceInformationUpdate() { }
    }

    public sealed class DeviceWatcher
    {
        private DeviceWatcher() { }

        public DeviceWatcherStatus Status => throw WinRT.NotSupported();
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated { add => throw WinRT.NotSupported(); remove => throw WinRT.NotSupported(); }

        public void Start() => throw WinRT.NotSupported();
        public void Stop() => throw WinRT.NotSupported();
    }
}
