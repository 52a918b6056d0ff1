/*
 * Plugs the Windows CompuTrainer connector into the shared DeviceService and watches for the
 * trainer appearing and disappearing. The constructor forwards its dependencies to the base and
 * fills the Android ANT slots with null HAL objects created here. Two timers on the task pool
 * scheduler tick every three seconds. One registers and connects a WindowsCompuTrainerDevice when
 * none is listed and Locate finds a port. The other stops the helper and reports the device lost
 * once its port vanishes. Locate's events on ReceivedMessage and IsAvailable are therefore raised
 * on these timer threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.HAL.Bluegiga.Interfaces;
using ElneTia.Devices.HAL.Bluetooth.Interfaces;
using ElneTia.Devices.HAL.CompuTrainer.Interfaces;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.Bluegiga;
using ElneTia.Devices.Platform.Bluetooth;
using ElneTia.Devices.Platform.CompuTrainer;
using ElneTia.Devices.Studio.Bluegiga;
using ElneTia.Interfaces;

namespace ElneTia.Devices.Windows
{
    public class WindowsDeviceService : DeviceService
    {
        private readonly IDeviceDiscoveryTracking _deviceDiscoveryTracking;

        public WindowsDeviceService(
            IDeviceDiscoveryTracking deviceDiscoveryTracking,
            IUserFacingDeviceDiscovery userFacingDeviceDiscovery,
            IAntConnector antConnector,
            IEnumerable<IDeviceServiceStateHandler> stateHandlers,
            IDeviceController deviceController,
            IBluegigaHardwareConnector bluegigaHardwareConnector,
            IBluetoothHardwareConnector bluetoothHardwareConnector,
            IANTHardwareConnector antHardwareConnector,
            ICompuTrainerConnector compuTrainerConnector,
            IEnumerable<IBluegigaDeviceFactory> bluegigaFactories,
            IEnumerable<Platform.AndroidAnt.DeviceFactory> androidAntFactories,
            IEnumerable<IBluetoothDeviceFactory> bluetoothFactories,
            IFileLogger fileLogger,
            IDeviceScheduler deviceScheduler,
            IBluegigaRecorder bgRecorder
        ) : base(
            deviceDiscoveryTracking: deviceDiscoveryTracking,
            userFacingDeviceDiscovery: userFacingDeviceDiscovery,
            antConnector: antConnector,
            stateHandlers: stateHandlers,
            deviceController: deviceController,
            bluegigaHardwareConnector: bluegigaHardwareConnector,
            bluetoothHardwareConnector: bluetoothHardwareConnector,
            antHardwareConnector: antHardwareConnector,
            androidAntHardwareConnector: new HAL.AndroidAnt.NullAndroidAntHardwareConnector(),
            androidAntDeviceConnectorManager: new HAL.AndroidAnt.NullAndroidAntDeviceConnectorManager(),
            compuTrainerConnector: compuTrainerConnector,
            bluegigaFactories: bluegigaFactories,
            androidAntFactories: androidAntFactories,
            bluetoothFactories: bluetoothFactories,
            fileLogger: fileLogger,
            deviceScheduler: deviceScheduler,
            bluegigaRecorder: bgRecorder)
        {
            // Both watchers keep this reference to read and update the discovered list.
            _deviceDiscoveryTracking = deviceDiscoveryTracking;
        }

        /// <summary>
        /// Polls every three seconds, starting at once, and acts only while a CompuTrainer is in
        /// the discovered list, in the Connected state, and its port can no longer be located.
        /// While the port stays listed, Locate answers without a handshake and the live helper
        /// process is left alone.
        /// </summary>
        protected override void WatchCompuTrainerForDisconnection()
        {
            // The previous subscription is disposed first, so repeated calls keep a single timer
            // running.
            CompuTrainerDisconnectionWatcher?.Dispose();
            CompuTrainerDisconnectionWatcher = Observable
                .Timer(TimeSpan.Zero, TimeSpan.FromSeconds(3), DeviceScheduler.GetTaskPoolScheduler())
                .Select(_ => _deviceDiscoveryTracking.DiscoveredDevices.FirstOrDefault(d => d is WindowsCompuTrainerDevice))
                .Where(c => c != null && c.State == DeviceState.Connected && !CompuTrainerConnector.Locate())
                .Subscribe(c =>
                {
                    // Stop ends the helper process and clears the connector's port before the
                    // second search.
                    CompuTrainerConnector.Stop();

                    // The failed Locate in the filter has already marked the device unavailable,
                    // so this call runs the full search with handshakes.
                    if (!CompuTrainerConnector.Locate())
                    {
                        c.Disconnect();
                        _deviceDiscoveryTracking.DoDeviceLost(c, "computrainer disconnect reported");
                    }
                    else
                    {
                        // The trainer was found again, possibly under a new port name, so a new
                        // helper starts with that port.
                        CompuTrainerConnector.Connect();
                    }
                });
        }

        protected override void WatchForCompuTrainerConnection()
        {
            // The previous subscription is disposed first, so repeated calls keep a single timer
            // running.
            CompuTrainerConnectionWatcher?.Dispose();
            CompuTrainerConnectionWatcher = Observable
                .Timer(TimeSpan.Zero, TimeSpan.FromSeconds(3), DeviceScheduler.GetTaskPoolScheduler())
                .Where(_ => !_deviceDiscoveryTracking.DiscoveredDevices.Any(d => d is WindowsCompuTrainerDevice) && CompuTrainerConnector.Locate())
                .Subscribe(c =>
                {
                    _deviceDiscoveryTracking.DoDeviceDiscovered(new WindowsCompuTrainerDevice("CompuTrainer", this, DeviceController, CompuTrainerConnector, FileLogger, DeviceScheduler));
                    // The device to connect is looked up again in the discovered list rather than
                    // taken from the instance just created.
                    ConnectDevice(_deviceDiscoveryTracking.DiscoveredDevices.First(d => d is WindowsCompuTrainerDevice));
                });
        }
    }
}
