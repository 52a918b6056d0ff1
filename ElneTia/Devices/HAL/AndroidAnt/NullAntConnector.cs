/*
 * No-op ANT connector. It ignores every command, never reports background scanning, returns no
 * channel for any id, and exposes an empty response stream.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.ANT;
using ElneTia.Devices.Platform.ANT.Interfaces;

namespace ElneTia.Devices.HAL.AndroidAnt
{
    public class NullAntConnector : IAntConnector
    {
        public void Init()
        {
        }

        public void ConnectDevice(AbstractAntNonAndroidDevice device)
        {
        }

        public void DisconnectDevice(AbstractAntNonAndroidDevice device)
        {
        }

        public bool IsBackgroundScanning => false;

        public void Shutdown(AntShutdownReason reason)
        {
        }

        public void RefreshDiscoveredDevices()
        {
        }

        public byte? GetChannelFor(string id)
        {
            return null;
        }

        public void SetAntNetwork(AntNetworkType antNetwork)
        {
        }

        /// <summary>
        /// Built from an empty sequence, so subscribers receive only a completion notification and
        /// never a value.
        /// </summary>
        public IObservable<AntResponse> ResposeReceived { get; } = Enumerable.Empty<AntResponse>().ToObservable();

        public void DiscoverAntDevices()
        {
        }
    }
}
