/*
 * Starts or stops device discovery from the console. Exec reads Args.Action. "on" schedules work
 * on the task pool scheduler that subscribes console logging to the discovery, loss, state change
 * and connection streams, optionally registers an auto-connect target, then starts discovery.
 * "off" calls Terminate, which disposes each held subscription and clears its field. Args must be
 * set before Exec, and Exec returns true in every case, so the caller cannot see failures inside
 * the scheduled work.
 */
using System;
using System.Reactive.Concurrency;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Device.Commands.Interfaces;
using ElneTia.Devices.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{
    public class ScanCommand : ICommandDefinition
    {
        private readonly IConsoleViewUpdater _consoleController;
        private readonly IDeviceService _deviceService;
        private readonly IDeviceDiscoveryTracking _deviceDiscoveryTracking;
        private readonly IDeviceScheduler _deviceScheduler;
        private readonly FakeDeviceAutoconnector _deviceAutoconnector;

        /// <summary>
        /// Subscription handles kept so Terminate can dispose them; null means that stream is not
        /// subscribed.
        /// </summary>
        private IDisposable _deviceDiscoveredObservable;
        private IDisposable _deviceLostObservable;
        private IDisposable _deviceConnectedObservable;
        private IDisposable _deviceServiceThreadDisposable;
        private IDisposable _deviceDeviceStateChangedObserveable;

        public ScanCommand(IConsoleViewUpdater consoleController,
            IDeviceService deviceService,
            IDeviceDiscoveryTracking deviceDiscoveryTracking,
            IDeviceScheduler deviceScheduler,
            FakeDeviceAutoconnector deviceAutoconnector)
        {
            _consoleController = consoleController;
            _deviceService = deviceService;
            _deviceDiscoveryTracking = deviceDiscoveryTracking;
            _deviceScheduler = deviceScheduler;
            _deviceAutoconnector = deviceAutoconnector;
        }

        public string Name => "scan";

        /// <summary>
        /// Must be set before Exec; a null Args or a null Action makes Exec throw.
        /// </summary>
        public ScanArgs Args { get; set; }

        private void DeviceDiscovered(IDevice device)
        {
            _consoleController.UpdateView($"{device.GetType().Name} discovered - Id: {device.Id}", ConsoleLogLevel.Debug);
        }

        private void DeviceLost(IDevice device)
        {
            _consoleController.UpdateView($"{device.GetType().Name} lost - Id: {device.Id}", ConsoleLogLevel.Debug);
        }

        private void DeviceConnected(IDevice device)
        {
            _consoleController.UpdateView($"{device.GetType().Name} auto connected - Id: {device.Id}", ConsoleLogLevel.Info);
        }

        public bool Exec()
        {
            // The comparison is ordinal and case-sensitive, so "On" or any other value falls
            // through both branches and Exec still returns true.
            if (Args.Action.Equals("on"))
            {
                // The body runs later on a task pool thread, so Exec returns before any
                // subscription is made or discovery begins.
                _deviceScheduler.GetTaskPoolScheduler().Schedule(cancel =>
                {
                    _consoleController.UpdateView("Starting device service scan", ConsoleLogLevel.Debug);
                    _deviceDiscoveredObservable = _deviceDiscoveryTracking.DeviceDiscovered.Subscribe(DeviceDiscovered);
                    _deviceLostObservable = _deviceDiscoveryTracking.DeviceLost.Subscribe(DeviceLost);
                    _deviceDeviceStateChangedObserveable = _deviceService.DeviceStateChanged.Subscribe(DeviceStateChanged);
                    // The connected subscription is created only when none is held, so a repeated
                    // "on" keeps a single connected handler.
                    if (_deviceConnectedObservable == null)
                    {
                        _deviceConnectedObservable = _deviceService.DeviceConnected.Subscribe(DeviceConnected);
                    }

                    // A null or empty AutoConnect registers nothing.
                    if (!string.IsNullOrEmpty(Args.AutoConnect))
                    {
                        _deviceAutoconnector.RegisterDeviceForAutoconnect(Args.AutoConnect);
                    }
                    // Subscribing before this call lets the handlers see events raised as soon as
                    // discovery starts.
                    _deviceService.DiscoverDevices();
                });
            }
            else if (Args.Action.Equals("off"))
            {
                Terminate();
            }

            return true;
        }

        private void DeviceStateChanged(IDevice device)
        {
            _consoleController.UpdateView($"{device.GetType().Name} - with Id {device.Id} - state changed: {device.State} ", ConsoleLogLevel.Info);
        }

        /// <summary>
        /// Each handle is disposed and then set to null, so a second call only logs the stopping
        /// line.
        /// </summary>
        public void Terminate()
        {
            _consoleController?.UpdateView("Stopping device service scan", ConsoleLogLevel.Debug);

            if (_deviceDiscoveredObservable != null)
            {
                _deviceDiscoveredObservable.Dispose();
                _deviceDiscoveredObservable = null;
            }

            if (_deviceLostObservable != null)
            {
                _deviceLostObservable.Dispose();
                _deviceLostObservable = null;
            }

            if (_deviceConnectedObservable != null)
            {
                _deviceConnectedObservable.Dispose();
                _deviceConnectedObservable = null;
            }

            if (_deviceDeviceStateChangedObserveable != null)
            {
                _deviceDeviceStateChangedObserveable.Dispose();
                _deviceDeviceStateChangedObserveable = null;
            }

            if (_deviceServiceThreadDisposable != null)
            {
                _deviceServiceThreadDisposable.Dispose();
                _deviceServiceThreadDisposable = null;
            }
        }

        /// <summary>
        /// Gives the command line form, e.g. "scan -Action on -AutoConnect id".
        /// </summary>
        public string ToStringFull()
        {
            return $"{Name} {Args}";
        }
    }
}
