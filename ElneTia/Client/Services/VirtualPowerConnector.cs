/*
 * Connects the configured virtual power device only while no other power device is registered, and
 * disconnects it when one is. The constructor builds a true/false stream from device registration
 * changes, and StartVirtualPowerDeviceDiscovery subscribes each newly configured virtual device to
 * it.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using JetBrains.Annotations;
using ReactiveUI;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Client.Services
{
	public class VirtualPowerConnector : IVirtualPowerConnector
	{
		private readonly IVirtualPowerDiscovery _virtualPowerDiscovery;
		private readonly IDeviceController _deviceController;

		public VirtualPowerConnector(IVirtualPowerDiscovery virtualPowerDiscovery, IDeviceController deviceController)
		{
			_virtualPowerDiscovery = virtualPowerDiscovery;
			_deviceController = deviceController;
			// StartWith forces an initial check before any registration change. Only power-device
			// changes trigger a recheck on the main thread, and DistinctUntilChanged emits only
			// when the answer flips.
			IsACompetingPowerDeviceConnected = _deviceController.DeviceRegistrationChanged
				.Where(tuple => tuple.Item2 is IPowerDevice)
				.Select(tuple => Unit.Default)
				.StartWith(Unit.Default)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Select(_ => _deviceController.GetDevices<IPowerDevice>()
					.Any(d => d is IVirtualPowerDevice == false))
				.DistinctUntilChanged();
		}

		public void StartVirtualPowerDeviceDiscovery()
		{
			var perDeviceRegistrations = new LifetimeManager();

			_virtualPowerDiscovery.ConfiguredDevice
				.DistinctUntilChanged()
				.Where(device => device != null)
				.Subscribe(virtualPowerDevice =>
				{
					// Because the stream begins with an initial value, a newly configured device
					// is connected or disconnected right away.
					IsACompetingPowerDeviceConnected
						.Subscribe(haveCompetingPowerDevice =>
						{
							if (haveCompetingPowerDevice)
							{
								virtualPowerDevice.Disconnect();
								return;
							}

							virtualPowerDevice.Connect();
						});
				});
		}

		public IObservable<bool> IsACompetingPowerDeviceConnected { [UsedImplicitly] get; }
	}
}
