/*
 * Power Beam Pro variant that also serves as a cadence source: cadence values from the cycling
 * power measurement are wrapped by DeviceController.GenerateCadenceUpdate and pushed on
 * CadenceUpdatedSubject. SubscribeToSubjects ties the device to a DeviceController, applying
 * trainer mode changes and forwarding power, speed and cadence updates.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Extensions;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    public class CycleOpsHammer : PowerBeamPro, ICadenceDevice
    {
        public CycleOpsHammer(string deviceId, string name, string advertisingName, DeviceService deviceService, IBluetoothAdapter hardwareConnector, IDeviceScheduler deviceScheduler) : base(deviceId, name, advertisingName, deviceService, hardwareConnector, deviceScheduler)
        {
            CyclingPowerMeasurement.CadenceUpdated.Subscribe(cadence =>
            {
                CadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence));
            }).RegisterWith(LifetimeManager);
        }

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // This is an iterator: nothing subscribes until the caller enumerates it, and
            // enumerating twice subscribes twice. Trainer mode changes are observed on the task
            // pool scheduler, so SetTrainerMode runs on a pool thread rather than the thread
            // raising TrainerModeChanged.
            yield return deviceController.TrainerModeChanged.ObserveOn(_deviceScheduler.GetTaskPoolScheduler()).Subscribe(_ =>
            {
                SetTrainerMode(deviceController.TrainerMode);
            }).RegisterWith(LifetimeManager);
            // Each subscription is both registered with LifetimeManager and yielded to the caller,
            // so either one may dispose it.
            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate).RegisterWith(LifetimeManager);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate).RegisterWith(LifetimeManager);
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate).RegisterWith(LifetimeManager);
        }
    }
}
