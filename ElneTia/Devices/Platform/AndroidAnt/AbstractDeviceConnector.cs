/*
 * Runs one ANT plugin connection through access request, result callback, device state changes and
 * a watchdog timer. Connect sets the connecting flag under a lock, pauses the background scan on
 * the task pool, then calls PccRequestAccess on the main thread. The plugin answers through
 * PccCallback_OnResultReceived, which lets the subclass take the device, marks it connected, and
 * then either releases access or starts the update timer and replays the initial state through
 * PccCallback_OnDeviceStateChange. Subclasses call UpdateReceived for each data update, and the
 * 7-second timer uses that count to detect a silent sensor. CleanupAfterDisconnect is the teardown
 * shared by the Dead state, failed access, the watchdog and outside callers.
 */
namespace ElneTia.Devices.Platform.AndroidAnt
{
    using System;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using ElneTia.Devices.Client.Interfaces;
    using ElneTia.Devices.HAL.AndroidAnt;
    using ElneTia.Devices.HAL.AndroidAnt.Pcc;
    using ElneTia.Devices.HAL.AndroidAnt.Pcc.Types;
    using ElneTia.Interfaces;

    public abstract class AbstractDeviceConnector : AntPluginPcc_IPluginAccessResultReceiver, AntPluginPcc_IDeviceStateChangeReceiver
    {
        private readonly object _syncRoot = new object();

        private readonly IAndroidAntScanController _antScanController;
        private readonly IDeviceScheduler _deviceScheduler;
        /// <summary>
        /// _connecting stays true from Connect until an access result or a Dead state arrives;
        /// together with _connected it makes repeated Connect calls no-ops and stops Disconnect
        /// during a pending request.
        /// </summary>
        private bool _connecting;
        private bool _connected;
        /// <summary>
        /// Holds the delayed Searching action; null means none is pending, so repeated Searching
        /// reports do not stack timers.
        /// </summary>
        private IDisposable _scanningTimeout;
        private IDisposable _updateTimer;
        /// <summary>
        /// Incremented by UpdateReceived and reset to zero on every update timer tick.
        /// </summary>
        private int _updatesSinceLastCheck;

        protected AbstractDeviceConnector(IFileLogger fileLogger, IAndroidAntScanController antScanController, IDeviceScheduler deviceScheduler)
        {
            _antScanController = antScanController;
            _deviceScheduler = deviceScheduler;
            FileLogger = fileLogger;
        }

        protected abstract AbstractAntAndroidDevice Device { get; }

        protected IFileLogger FileLogger { get; }

        protected abstract void SendOutNullUpdates();

        protected abstract void PccRequestAccess();

        /// <summary>
        /// Returning false makes the result callback return early: the flags are untouched, so
        /// _connecting stays true, and the background scan paused in Connect is not resumed.
        /// </summary>
        protected abstract bool PccHandleRequestAccessCompletion(AntPluginPcc_JavaLangObject device);

        protected abstract void PccAccessRequestsDone();

        protected abstract void PccReleaseAccess();

        protected virtual void PccTracking()
        {
        }

        public void Connect()
        {
            lock (_syncRoot)
            {
                if (_connecting || _connected)
                {
                    return;
                }

                FileLogger.WriteLine($"ANT Connect {Device.GetType().Name} {Device.FriendlyId}. Connected: {_connected}", GetType().Name);

                _connecting = true;
                _connected = false;

                // Two hops: the scan is paused on the task pool, then access is requested on the
                // main thread. The string state argument is ignored by both lambdas.
                _deviceScheduler.GetTaskPoolScheduler().Schedule(string.Empty, (_, _) =>
                {
                    _antScanController.PauseBackgroundScan();
                    return _deviceScheduler.GetMainThreadScheduler().Schedule(string.Empty, (_, _) =>
                    {
                        PccRequestAccess();
                        return Disposable.Empty;
                    });
                });
            }
        }

        public void PccCallback_OnDeviceStateChange(AntPluginPcc_DeviceState newDeviceState)
        {
            FileLogger.WriteLine($"ANT PccCallback_OnDeviceStateChange {Device.GetType().Name} {Device.FriendlyId} {newDeviceState}", GetType().Name);

            var state = newDeviceState.State;
            // Searching starts a 3-second grace period. For example, Searching at 0 s followed by
            // Tracking at 2 s disposes the timer, so no null updates go out. With no other state
            // by 3 s, the device is told it is searching and null updates are sent.
            if (state == AntPluginPcc_DeviceState.AntPluginPcc_DeviceState_Enum.Searching)
            {
                if (_scanningTimeout == null)
                {
                    _scanningTimeout = _deviceScheduler.GetTaskPoolScheduler().Schedule(
                        (string)null,
                        TimeSpan.FromSeconds(3),
                        (_, _) =>
                        {
                            Device.OnHardwareSearchingForDevice();
                            SendOutNullUpdates();
                            return Disposable.Empty;
                        });
                }
            }
            else
            {
                // Any state other than Searching cancels a pending grace timer.
                _scanningTimeout?.Dispose();
                _scanningTimeout = null;

                if (state == AntPluginPcc_DeviceState.AntPluginPcc_DeviceState_Enum.Tracking)
                {
                    Device.OnHardwareConnectorTracked();
                    PccTracking();
                }
                else if (state == AntPluginPcc_DeviceState.AntPluginPcc_DeviceState_Enum.Dead)
                {
                    FileLogger.WriteLine("ANT DEAD device state for " + Device.GetType().Name + " " + Device.FriendlyId + ".", GetType().Name);
                    // Resetting both flags lets a later Connect start again; a Dead state reports
                    // the disconnect with true, while a failed access result reports it with
                    // false.
                    _connecting = false;
                    _connected = false;

                    CleanupAfterDisconnect();

                    Device.OnAntHardwareConnectorDisconnected(true);
                }
            }
        }

        public void PccCallback_OnResultReceived(
            AntPluginPcc_JavaLangObject pccDevice,
            AntPluginPcc_RequestAccessResult result,
            AntPluginPcc_DeviceState pccDeviceState)
        {
            FileLogger.WriteLine($"ANT PccCallback_OnResultReceived {Device.GetType().Name} {Device.FriendlyId} {result} {pccDeviceState}", GetType().Name);

            if (!result.IsSuccess)
            {
                _connecting = false;
                _connected = false;

                CleanupAfterDisconnect();

                Device.OnAntHardwareConnectorDisconnected(false);
            }
            else
            {
                if (!PccHandleRequestAccessCompletion(pccDevice))
                {
                    return;
                }

                _connecting = false;
                _connected = true;

                // Access was granted but the user no longer wants the device, so it is released at
                // once instead of being tracked.
                if (!Device.UserIntendsToConnect)
                {
                    PccReleaseAccess();
                }
                else
                {
                    PccAccessRequestsDone();

                    StartUpdateTimer();

                    // Feeds the state from the access result through the normal handler, so an
                    // initial Tracking or Searching is treated like a later one.
                    PccCallback_OnDeviceStateChange(pccDeviceState);
                }
            }

            // Resumes the scan paused in Connect, after both success and failure.
            _antScanController.ResumeBackgroundScan();
        }

        protected virtual void StartUpdateTimer()
        {
            // Disposing the previous subscription keeps at most one interval running.
            _updateTimer?.Dispose();
            _updateTimer = Observable
                .Interval(TimeSpan.FromSeconds(7), _deviceScheduler.GetMainThreadScheduler())
                .Subscribe(_ =>
                {
                    OnUpdateTimer();
                });
        }

        private void OnUpdateTimer()
        {
            // A tick with zero updates while the device is Connected tears down the connection;
            // with 5 updates only "Received 5 updates" is logged. Zero updates in any other device
            // state are only logged.
            if (_updatesSinceLastCheck == 0 && Device.State == DeviceState.Connected)
            {
                FileLogger.WriteLine("ANT Not receiving updates from " + Device.GetType().Name + " " + Device.FriendlyId + ". Attempting to reconnect", GetType().Name);
                CleanupAfterDisconnect();
            }
            else
            {
                FileLogger.WriteLine($"ANT Received {_updatesSinceLastCheck} updates from {Device.GetType().Name} {Device.FriendlyId}", GetType().Name);
            }

            _updatesSinceLastCheck = 0;
        }

        public void Disconnect()
        {
            lock (_syncRoot)
            {
                FileLogger.WriteLine($"ANT Disconnect {Device.GetType().Name} {Device.FriendlyId}. Connected: {_connected}", GetType().Name);
                // While a request is pending nothing is released here; the result callback then
                // checks UserIntendsToConnect.
                if (!_connecting)
                {
                    PccReleaseAccess();
                }
            }
        }

        protected void UpdateReceived()
        {
            _updatesSinceLastCheck++;
        }

        /// <summary>
        /// Timers are disposed before access is released, so neither the watchdog nor the Searching
        /// timeout can fire during teardown.
        /// </summary>
        public void CleanupAfterDisconnect()
        {
            _updateTimer?.Dispose();
            _updateTimer = null;

            _scanningTimeout?.Dispose();
            _scanningTimeout = null;

            PccReleaseAccess();
            SendOutNullUpdates();
        }
    }
}
