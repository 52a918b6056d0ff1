/*
 * Power Beam Pro variant that adds cadence: each cadence value from the cycling power measurement
 * becomes a cadence update on CadenceUpdatedSubject. SubscribeToSubjects connects the device to a
 * DeviceController. The trainer also reports calibration as unsupported.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Extensions;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    public class CycleOpsMagnus : PowerBeamPro, ICadenceDevice
    {
        public CycleOpsMagnus(string deviceId, string name, string advertisingName, DeviceService deviceService, IBluetoothAdapter hardwareConnector, IDeviceScheduler deviceScheduler) : base(deviceId, name, advertisingName, deviceService, hardwareConnector, deviceScheduler)
        {
            CyclingPowerMeasurement.CadenceUpdated.Subscribe(cadence =>
            {
                CadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence));
            }).RegisterWith(LifetimeManager);
        }

        /// <summary>
        /// A lazy iterator, so the four subscriptions are made only as the caller enumerates. The
        /// trainer mode handler reads deviceController.TrainerMode on a task pool thread at the
        /// time it runs, not the value current when the event fired.
        /// </summary>
        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            yield return deviceController.TrainerModeChanged.ObserveOn(_deviceScheduler.GetTaskPoolScheduler()).Subscribe(_ =>
            {
                SetTrainerMode(deviceController.TrainerMode);
            }).RegisterWith(LifetimeManager);
            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate).RegisterWith(LifetimeManager);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate).RegisterWith(LifetimeManager);
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate).RegisterWith(LifetimeManager);
        }

        /// <summary>
        /// Fixed to false, so callers see this trainer as not supporting calibration.
        /// </summary>
        public override bool? IsCalibrationSupported => false;
    }
}
