/*
 * Manages the connection lifecycle of a single peripheral by reacting to CBCentralManager
 * callbacks. Connect and Disconnect are queued on the Bluetooth scheduler, and the flags
 * _calledConnect and _calledCancel record which request is pending, so duplicate or late callbacks
 * are logged and ignored. Once a connection succeeds, a DevicePeripheralConnector takes over
 * discovery, and its last-received time is mirrored here. Every disconnect path goes through
 * HandlePeripheralDisconnected, which resets all flags and tells the device whether the loss can
 * be recovered. A master timer calls CheckIfLostForMasterTimer, which uses the last advertisement
 * time to report the device lost or to cancel a connect attempt that has stalled.
 */
using System;
using ElneTia.Devices.Platform.Blue;
using CoreBluetooth;
using System.Reactive.Concurrency;
using ElneTia.Devices.Platform.Bluetooth;
using ElneTia.Devices.Studio.Bluetooth;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using System.Reactive.Disposables;
using Newtonsoft.Json;

namespace ElneTia.Devices.iOS.Bluetooth
{
    internal class PeripheralDevice
	{
		private readonly CBCentralManager _centralManager;
		private readonly IScheduler _bluetoothScheduler;
		private readonly CBPeripheral _peripheral;
		private readonly AbstractBluetoothDevice _device;
		private readonly Action _onLostCallback;
		private readonly IBluetoothRecorder _recorder;

		/// <summary>
		/// Refreshed on discovery, connect and disconnect, and compared against the threshold from
		/// the master timer.
		/// </summary>
		private DateTime _lastSeenAdvertisingData;
		private bool _calledConnect;
		private bool _calledCancel;
		/// <summary>
		/// These two flags feed the recoverable decision when the central manager reports that the
		/// peripheral closed.
		/// </summary>
		private bool _deviceClosingDueToConnectionFailure;
		private bool _deviceClosingDueToTimeout;
		private IDisposable _lastRecvDataDisposer;

		private DevicePeripheralConnector _peripheralConnector;

		public readonly AdvertisingData AdvertisingData;

		public DateTime LastRecvData { get; private set; }

		internal PeripheralDevice(AbstractBluetoothDevice device,
		                          CBCentralManager centralManager,
		                          CBPeripheral peripheral,
		                          AdvertisingData advertisingData,
		                          IScheduler bluetoothScheduler,
		                          Action onLostCallback,
		                          IBluetoothRecorder recorder)
		{
			_centralManager = centralManager;
			_bluetoothScheduler = bluetoothScheduler;
			_peripheral = peripheral;
			_device = device;
			_onLostCallback = onLostCallback;
			_recorder = recorder;

			_lastSeenAdvertisingData = DateTime.UtcNow;

			AdvertisingData = advertisingData;
		}

        public string Id => _device?.Id;

		public bool IsConnected => _device.State == DeviceState.Connected;

        public string GetDeviceInfo()
		{
            return JsonConvert.SerializeObject(new { Id = _device?.Id, Network = _device?.Network, Name = _device?.Name });
		}

		public void Connect()
		{
			// Because _calledConnect is checked inside the scheduled action, repeated Connect
			// calls while one is pending send only one ConnectPeripheral.
			_bluetoothScheduler.Schedule(() =>
			{
				if (!_calledConnect)
				{
					LogWithDeviceId("Asking central manager to connect device.");

					_centralManager.ConnectPeripheral(_peripheral, null);
					_lastSeenAdvertisingData = DateTime.UtcNow;

					_calledConnect = true;
					// A new attempt clears any leftover cancel and close-reason state from the
					// previous attempt.
					_calledCancel = false;

					_deviceClosingDueToTimeout = false;
					_deviceClosingDueToConnectionFailure = false;
				}
			});
		}

		public void Disconnect()
		{
			_bluetoothScheduler.Schedule(() =>
			{
				if (_calledConnect)
				{
					CancelPeripheralConnection();

					_lastSeenAdvertisingData = DateTime.UtcNow;
					_deviceClosingDueToTimeout = false;
				}
				else
				{
					// If there was no connect to cancel, the device is told directly that it is
					// disconnected.
					_device.OnDisconnected();
				}
			});
		}

		public void CentralManageSaysBluetoothIsUnavailable()
		{
			// Losing Bluetooth is treated as recoverable, so the device is reset and then reported
			// as lost.
			HandlePeripheralDisconnected(isRecoverable: true);
			_onLostCallback();
		}

		public void CentralManagerSaysDiscovered(CBPeripheral peripheral, sbyte rssi)
		{
			_peripheral.AssertIsSameAs(peripheral);
			_lastSeenAdvertisingData = DateTime.UtcNow;

			// A peripheral seen while idle is connected automatically.
			if (_device.State == DeviceState.Disconnected && !_calledConnect)
			{
				Connect();
			}

            _device?.NotifyRssiDataReceived(rssi);
        }

		public void CentralManagerSaysConnected(CBPeripheral peripheral)
		{
			_peripheral.AssertIsSameAs(peripheral);

			if (!_calledConnect)
			{
				LogWithDeviceId(
				    "saw an assumedly benign error, that CBCentralManagerAssumptionError reported a connection success when we did not have a pending call to connect.");
				return;
			}

			if (_calledCancel)
			{
				LogWithDeviceId(
				    "ignoring CBCentralManager's notificaton that a connection completed because we've asked to close the connection.");
				return;
			}

			if (_peripheralConnector != null)
			{
				LogWithDeviceId(
					"benign error: received duplicated 'connected' messages from the CentralManager for one connect call.");
				return;
			}

			// At most one connector exists per connection, because a duplicate connected callback
			// returns early above.
			_peripheralConnector = new DevicePeripheralConnector(_device, _peripheral, _bluetoothScheduler, _recorder);
			_peripheralConnector.StartDiscovery();
			_lastRecvDataDisposer =_peripheralConnector.LastRecvData.Subscribe(ls =>
			                                                 {
				                                                 LastRecvData = ls;
			                                                 });
		}

		public void CentralManagerReportedFailedToConnect()
		{
			if (_calledConnect)
			{
				_deviceClosingDueToConnectionFailure = true;
				CancelPeripheralConnection();
			}
			else
			{
				LogWithDeviceId(
				    "saw an assumedly benign error, that CBCentralManagerAssumptionError reported a connection failure after reporting the connection closed.");
				_device.OnDeviceDisconnected(recoverable: false);
			}
		}

		public void CentralManagerReportedPeripheralClosed(bool wasLost, bool wasUnexpectedError)
		{
			// For example, a timeout close with no error gives recoverable = true and
			// userIntentionalDisconnect = false, so the device is told the loss is recoverable. If
			// wasUnexpectedError is true, the device is told it is not recoverable, but the lost
			// callback can still run.
			bool recoverable = wasLost || _deviceClosingDueToTimeout;
			bool userIntentionalDisconnect = _deviceClosingDueToConnectionFailure || wasUnexpectedError;

			HandlePeripheralDisconnected(isRecoverable: recoverable && !userIntentionalDisconnect);

			if (recoverable && !_device.State.ShowsUserIntentToConnect())
			{
				_onLostCallback();
			}
		}

		public void CheckIfLostForMasterTimer(DateTime lostThreshold)
		{
			// The device is reported lost when it has no pending connect, has not advertised since
			// the threshold, and the user shows no intent to connect.
			if (!_calledConnect
				&& _lastSeenAdvertisingData < lostThreshold
			    && !_device.State.ShowsUserIntentToConnect())
			{
				_onLostCallback();
			}
			else if (_calledConnect && _peripheralConnector == null && _lastSeenAdvertisingData < lostThreshold)
			{
				if (_peripheral.State == CBPeripheralState.Disconnected)
				{
					HandlePeripheralDisconnected(isRecoverable: true);
					_onLostCallback();
				}
				else if (_peripheral.State != CBPeripheralState.Disconnecting)
				{
					LogWithDeviceId("timed out while waiting to connect.");
					// The timeout flag is set only if no cancel is already pending, so a cancel
					// the user asked for keeps its own close reason.
					if (!_calledCancel)
					{
						_deviceClosingDueToTimeout = true;
					}

					CancelPeripheralConnection();
				}
			}
		}

		private void CancelPeripheralConnection()
		{
			// Repeated calls do nothing until HandlePeripheralDisconnected clears _calledCancel.
			if (!_calledCancel)
			{
				LogWithDeviceId("Asking central manager to disconnect device.");
				_calledCancel = true;

				_centralManager.CancelPeripheralConnection(_peripheral);

				_peripheralConnector?.Cleanup();
				_lastRecvDataDisposer?.Dispose();
			}
		}

		private void HandlePeripheralDisconnected(bool isRecoverable)
		{
			_peripheralConnector?.Cleanup();
			// Setting the connector to null lets the next connected callback create a fresh
			// connector.
			_peripheralConnector = null;

			_calledConnect = false;
			_calledCancel = false;
			_deviceClosingDueToTimeout = false;
			_deviceClosingDueToConnectionFailure = false;

			_device.OnDeviceDisconnected(isRecoverable);
			_lastRecvDataDisposer?.Dispose();
		}

		private void LogWithDeviceId(string message)
		{
			TrackingLastFileLogger.Log(
			    $"Device {_device.Id} with peripheral state {_peripheral.State} {message}.", GetType().Name);
		}
	}
}
