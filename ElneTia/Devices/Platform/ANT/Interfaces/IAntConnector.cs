/*
 * ANT connection manager that initializes, connects and disconnects devices, discovers and
 * refreshes them, sets the ANT network, streams received responses and shuts down for a given
 * reason.
 */
using System;
using ElneTia.Devices.Client.Interfaces;

namespace ElneTia.Devices.Platform.ANT.Interfaces
{
    /// <summary>
    /// Reason passed to Shutdown: ANT became unavailable or the device service was disposed.
    /// </summary>
    public enum AntShutdownReason
    {
        AntBecameUnavailable,
        DeviceServiceDisposed
    }

    public interface IAntConnector
    {
        void Init();
        void ConnectDevice(AbstractAntNonAndroidDevice device);
        void DisconnectDevice(AbstractAntNonAndroidDevice device);
        bool IsBackgroundScanning { get; }
        IObservable<AntResponse> ResposeReceived { get; }
        void Shutdown(AntShutdownReason reason);
        void RefreshDiscoveredDevices();
        void SetAntNetwork(AntNetworkType antNetwork);
        void DiscoverAntDevices();
    }
}
