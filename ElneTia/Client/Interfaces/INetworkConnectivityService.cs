/*
 * Reports current network connectivity and emits each change as a boolean.
 */
using System;

namespace ElneTia.Client.Interfaces
{
    public interface INetworkConnectivityService
    {
        bool IsConnected { get; }
        IObservable<bool> IsConnectedChanged { get; }
    }
}
