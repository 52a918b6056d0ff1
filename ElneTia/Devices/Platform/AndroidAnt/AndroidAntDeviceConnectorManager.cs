/*
 * Keeps one connector per device, keyed by the device's Id parsed as an int, and creates it lazily
 * through an injected factory delegate. ConnectDevice hops to the main thread, then gets or
 * creates the connector and calls Connect. DisconnectDevice acts only if a connector already
 * exists. Clear runs cleanup on every connector and forgets them all, so the next connect builds a
 * new one. Every access to the map is made under _syncRoot.
 */
namespace ElneTia.Devices.Platform.AndroidAnt
{
    using System;
    using System.Collections.Generic;
    using System.Reactive.Disposables;
    using ElneTia.Devices.Client.Interfaces;

    public class AndroidAntDeviceConnectorManager : IAndroidAntDeviceConnectorManager
    {
        private readonly object _syncRoot = new object();

        private readonly Func<string, IDictionary<string, object>, AbstractDeviceConnector> _connectorFactory;
        private readonly IDeviceScheduler _deviceScheduler;

        private readonly Dictionary<int, AbstractDeviceConnector> _deviceConnectors =
            new Dictionary<int, AbstractDeviceConnector>();

        public AndroidAntDeviceConnectorManager(
            Func<string, IDictionary<string, object>, AbstractDeviceConnector> connectorFactory,
            IDeviceScheduler deviceScheduler)
        {
            _connectorFactory = connectorFactory;
            _deviceScheduler = deviceScheduler;
        }

        public void Clear()
        {
            lock (_syncRoot)
            {
                foreach (var hardwareConnector in _deviceConnectors.Values)
                {
                    hardwareConnector.CleanupAfterDisconnect();
                }

                _deviceConnectors.Clear();
            }
        }

        public void DisconnectDevice(AbstractAntAndroidDevice device)
        {
            // int.Parse throws for a non-numeric Id before the lock is taken.
            var deviceId = int.Parse(device.Id);
            lock (_syncRoot)
            {
                if (_deviceConnectors.ContainsKey(deviceId))
                {
                    _deviceConnectors[deviceId].Disconnect();
                }
            }
        }

        private AbstractDeviceConnector GetOrCreateConnector(AbstractAntAndroidDevice device)
        {
            var deviceId = int.Parse(device.Id);
            lock (_syncRoot)
            {
                if (_deviceConnectors.ContainsKey(deviceId))
                {
                    return _deviceConnectors[deviceId];
                }

                // The delegate receives the device's runtime type name, for example
                // "CadenceDevice", and the device itself under the key "device".
                var connector = _connectorFactory(
                    device.GetType().Name,
                    new Dictionary<string, object>
                    {
                        { "device", device },
                    });

                _deviceConnectors.Add(deviceId, connector);

                return connector;
            }
        }

        public void ConnectDevice(AbstractAntAndroidDevice device)
        {
            // ConnectDevice returns before the connector exists; repeated calls are absorbed by
            // the guard in Connect.
            _deviceScheduler.GetMainThreadScheduler().Schedule(string.Empty, (_, _) =>
            {
                GetOrCreateConnector(device).Connect();
                return Disposable.Empty;
            });
        }
    }
}
