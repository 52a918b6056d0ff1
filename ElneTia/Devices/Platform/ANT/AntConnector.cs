/*
 * Turns raw messages from the hardware connector into AntResponse objects and manages ANT channels
 * through the channel tracker. Init subscribes to the hardware connector once, under a lock. Each
 * message with more than one byte becomes a response that is pushed to ResposeReceived observers
 * first and then to the master handler. Device pairing and the two background scans open and close
 * tracker channels keyed by a device id or by "scan" and "saris-scan", and each command is built
 * only once the tracker has picked a channel number. Shutdown drops the subscription, so Init must
 * run again before messages flow.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Commands;
using ElneTia.Devices.Platform.ANT.Interfaces;

namespace ElneTia.Devices.Platform.ANT
{
    public class AntConnector : IAntConnector
    {
        private readonly MasterAntHandler _handler;
        /// <summary>
        /// Null until Init subscribes and again after Shutdown; Init only subscribes while this is
        /// null, so a second Init call does not add a duplicate subscription.
        /// </summary>
        private IDisposable _receivedMessageSubscription;
        private readonly IAntChannelTracker _antChannelTracker;
        private readonly IANTHardwareConnector _antHardwareConnector;

        private AntNetworkType _antNetwork;
        private readonly ISubject<AntResponse> _responseReceivedSubject = new Subject<AntResponse>();

        private readonly object _initLock = new object();

        public AntConnector(
            IAntChannelTracker antChannelTracker,
            IANTHardwareConnector antHardwareConnector,
            MasterAntHandler masterAntHandler)
        {
            _antChannelTracker = antChannelTracker;
            _antHardwareConnector = antHardwareConnector;
            _handler = masterAntHandler;
        }

        public void Init()
        {
            lock (_initLock)
            {
                if (_receivedMessageSubscription == null)
                {
                    _receivedMessageSubscription =
                        _antHardwareConnector.ReceivedMessage
                            .ObserveOn(Scheduler.Immediate)
                            .Subscribe(
                                message =>
                                {
                                    // Messages of size 0 or 1 are dropped, so every response has
                                    // at least a channel byte and one more byte to read.
                                    if (message.Size > 1)
                                    {
                                        // The first data byte is passed as the channel number, and
                                        // the receive time is stamped in UTC here rather than
                                        // taken from the message.
                                        var response = AntResponse.Create(message.Data[0], DateTime.UtcNow, message);
                                        DoAntResponseReceived(response);
                                    }
                                }
                            );
                }
            }
        }

        public void ConnectDevice(AbstractAntNonAndroidDevice device)
        {
            // The tracker reports false when it cannot open the channel. The lambda receives the
            // channel number the tracker picked, so the pairing command is bound to that channel.
            var opened = _antChannelTracker.GetOrOpenChannel(
                device.Id,

                // The following function acts as a factory function for the command.
                // It passes in the channel number chosen to the command so that the command
                // has knowledge of which channel to act on.
                channelToOpen =>
                {
                    var cmd = device.GetPairingCommand(this, channelToOpen);
                    // Success reports the channel as opened, while Error closes the tracker
                    // channel for this device id and reports closure with false once the close
                    // finishes.
                    cmd.Success.Subscribe(_ => device.DoDeviceChannelOpened());
                    cmd.Error.Subscribe(_ =>
                    {
                        CloseChannel(device.Id, () => device.DoDeviceChannelClosed(false));
                    });
                    return cmd;
                }
            );

            // When no channel is free, the failure is logged and then reported through the same
            // DoDeviceChannelClosed(false) call that the command's Error path uses.
            if (!opened)
                TrackingLastFileLogger.Log(
                    $"Pairing failed for {device.Id} because no channel was available",
                    GetType().Name
                );

            if (!opened)
                device.DoDeviceChannelClosed(false);
        }

        public void DisconnectDevice(AbstractAntNonAndroidDevice device)
        {
            // Passes true, whereas the failure paths in ConnectDevice pass false.
            CloseChannel(device.Id, () => device.DoDeviceChannelClosed(true));
        }

        public void CloseChannel(string id, Action onFinished = null)
        {
            // The close command is built with whatever channel number the tracker holds for this
            // id. onFinished is optional and is handed straight to the tracker.
            _antChannelTracker.CloseChannel(
                id,
                channelToClose => new CloseChannelCommand(channelToClose, this, _antHardwareConnector),
                onFinished
            );
        }

        /// <summary>
        /// Set to true by DiscoverAntDevices and to false by StopAntDeviceDiscovery and Shutdown.
        /// SetAntNetwork reads it to decide whether to restart discovery.
        /// </summary>
        public bool IsBackgroundScanning { get; private set; }

        public void Shutdown(AntShutdownReason reason)
        {
            // The field is cleared as well as disposed, so that a later Init sees null and
            // subscribes again.
            _receivedMessageSubscription?.Dispose();
            _receivedMessageSubscription = null;

            _handler.Shutdown(reason);
            // Channel assignments are cleared here, but no close command is sent for them.
            _antChannelTracker.ClearChannelAssignments();
            IsBackgroundScanning = false;
            // Connected/ Paired devices should be unaffected.
        }

        public void RefreshDiscoveredDevices()
        {
            _handler.RefreshDiscoveredDevices();
        }

        public IObservable<AntResponse> ResposeReceived => _responseReceivedSubject;

        internal void DoAntResponseReceived(AntResponse antResponse)
        {
            // Subject observers see each response before the master handler processes it.
            _responseReceivedSubject.OnNext(antResponse);
            _handler.Handle(antResponse);
        }

        public void SetAntNetwork(AntNetworkType antNetwork)
        {
            _antNetwork = antNetwork;
            // Running discovery again moves scanning to the new network, because each Discover
            // method first closes the other network's scan key.
            if (IsBackgroundScanning) DiscoverAntDevices();
        }

        public void DiscoverAntDevices()
        {
            // The flag is set even when the network matches neither case or when the scan channel
            // fails to open.
            IsBackgroundScanning = true;
            // A network value other than AntPlus or Saris opens no scan channel.
            switch (_antNetwork)
            {
                case AntNetworkType.AntPlus:
                    DiscoverAntPlusDevices();
                    break;

                case AntNetworkType.Saris:
                    DiscoverSarisDevices();
                    break;
            }
        }

        private void StopAntDeviceDiscovery()
        {
            IsBackgroundScanning = false;
            // Both keys are closed whichever network is active, because only one of them can be
            // open at a time.
            CloseChannel("saris-scan");
            CloseChannel("scan");
        }

        private void DiscoverAntPlusDevices()
        {
            // The Saris scan is closed first, so the two scan keys never hold channels together.
            CloseChannel("saris-scan");
            var opened = _antChannelTracker.GetOrOpenChannel(
                "scan",
                channelToOpen => new BackgroundScanCommand(
                    channelToOpen, this, _antHardwareConnector
                )
            );

            if (!opened)
                TrackingLastFileLogger.Log(
                    "Failed to enable ANT+ discovery.  ANT scanning is currently disabled.",
                    GetType().Name
                );
        }

        private void DiscoverSarisDevices()
        {
            CloseChannel("scan");
            var opened = _antChannelTracker.GetOrOpenChannel(
                "saris-scan",
                channelToOpen => new SarisBackgroundScanCommand(channelToOpen, this, _antHardwareConnector)
            );

            if (!opened)
                TrackingLastFileLogger.Log(
                    "Failed to start ANT Saris discovery.  ANT scanning is currently disabled.",
                    GetType().Name
                );
        }
    }
}
