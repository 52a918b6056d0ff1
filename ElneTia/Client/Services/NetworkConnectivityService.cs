/*
 * Reports whether any network is available, now through a property and later through a stream of
 * changes.
 */
using System;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Services
{
    /// <summary>
    /// Network state from the operating system; IsConnectedChanged reports later changes only.
    /// </summary>
    public class NetworkConnectivityService : INetworkConnectivityService
    {
        public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();

        /// <summary>
        /// Each subscriber adds its own handler to the static NetworkAvailabilityChanged event, and
        /// that handler is removed again when the subscription is disposed.
        /// </summary>
        public IObservable<bool> IsConnectedChanged { get; } = Observable
            .FromEventPattern<NetworkAvailabilityChangedEventHandler, NetworkAvailabilityEventArgs>(
                handler => NetworkChange.NetworkAvailabilityChanged += handler,
                handler => NetworkChange.NetworkAvailabilityChanged -= handler)
            .Select(e => e.EventArgs.IsAvailable);
    }
}
