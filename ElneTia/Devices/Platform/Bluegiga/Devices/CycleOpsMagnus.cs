/*
 * PowerBeamPro trainer variant that adds cadence reporting and reports calibration as unsupported.
 * Cadence from the power measurement is published through the cadence subject. Once attached, the
 * device follows the controller's trainer mode and forwards power, speed and cadence updates to
 * it.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using ElneTia.Extensions;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
	public class CycleOpsMagnus : PowerBeamPro, ICadenceDevice
	{
		public CycleOpsMagnus(string deviceId, string name, DeviceService deviceService, IBluegigaAdapter hardwareConnector, IDeviceScheduler deviceScheduler) 
			: base(deviceId, name, deviceService, hardwareConnector, deviceScheduler)
		{
			// Each cadence reading becomes a controller-built update on CadenceUpdatedSubject. The
			// subscription is tied to LifetimeManager.
			CyclingPowerMeasurement.CadenceUpdated
				.Subscribe(cadence => CadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence)))
				.RegisterWith(LifetimeManager);
		}

		/// <summary>
		/// Subscriptions are created lazily as the caller enumerates this sequence.
		/// </summary>
		protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
		{
			// On each change, the controller's current TrainerMode is read and applied on a task
			// pool thread. The event's own value is ignored.
			yield return deviceController.TrainerModeChanged.ObserveOn(_deviceScheduler.GetTaskPoolScheduler())
				.Subscribe(_ => SetTrainerMode(deviceController.TrainerMode))
				.RegisterWith(LifetimeManager);
			
			yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate).RegisterWith(LifetimeManager);
			yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate).RegisterWith(LifetimeManager);
			yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate).RegisterWith(LifetimeManager);
		}

		/// <summary>
		/// Reported as false rather than null, so callers get a definite answer that calibration is
		/// unavailable.
		/// </summary>
		public override bool? IsCalibrationSupported => false;
	}
}
