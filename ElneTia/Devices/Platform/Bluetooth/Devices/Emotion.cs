/*
 * Drives a Bluetooth trainer that sends power, speed and cadence in one cycling power measurement
 * and takes load and mode commands through a control point characteristic. Each reading is
 * re-published on the base class's subjects, and SubscribeToSubjects forwards them to a
 * DeviceController while also listening for the controller's mode changes. A mode change goes
 * through SetTrainerMode, which hands this device to the mode object, records it as current and
 * then raises TrainerModeChanged. SetErgMode, SetStandardMode and SetResistanceMode send a command
 * to the control point and record the mode, but do not raise the event themselves.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    public class Emotion : AbstractCyclingPower, ITrainerDevice, ICadenceDevice
    {
        private readonly ISubject<ITrainerMode> _trainerModeChangedSubject = new Subject<ITrainerMode>();
        private readonly CyclingPowerKickrControlPoint _cyclingPowerKickrControlPoint;

        public Emotion(string id, string name, string advertisingName, DeviceService deviceService, IBluetoothAdapter hardwareConnector, IDeviceScheduler deviceScheduler)
            : base(id, name, advertisingName, deviceService, hardwareConnector, SensorType.Emotion, DeviceCategory.Trainer, deviceScheduler)
        {
            // Uses whatever WheelCircumference the base holds at construction, with no adjustment
            // applied.
            CyclingPowerMeasurement = new CyclingPowerMeasurement(WheelCircumference);
            CyclingPowerMeasurement.SpeedUpdated.Subscribe(speed => SpeedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed)));
            CyclingPowerMeasurement.CadenceUpdated.Subscribe(cadence => CadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence)));
            // Power is passed on as reported, including any negative value.
            CyclingPowerMeasurement.PowerUpdated.Subscribe(power => PowerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(this, power)));
            _cyclingPowerKickrControlPoint = new CyclingPowerKickrControlPoint();

            Characteristics = new List<ICharacteristic>
            {
                CyclingPowerMeasurement,
                _cyclingPowerKickrControlPoint
            };
        }

        public ushort DefaultErgPower => 60;
        public TrainerMode[] SupportedModes => new[] { TrainerMode.Erg, TrainerMode.Standard, TrainerMode.Resistance };

        public void SetTrainerMode(ITrainerMode trainerMode)
        {
            // A null mode is ignored, so the current mode and the event stay as they were.
            if (trainerMode == null)
                return;

            // Runs before the state change, so if the mode object throws, CurrentTrainerMode is
            // not updated and no event is raised.
            trainerMode.SetMode(this);
            CurrentTrainerMode = trainerMode;
            // Raised after CurrentTrainerMode is set, so subscribers that read it see the new
            // mode.
            _trainerModeChangedSubject.OnNext(trainerMode);
        }

        public IObservable<ITrainerMode> TrainerModeChanged => _trainerModeChangedSubject;

        public void SetErgMode(IErgMode ergMode)
        {
            // The requested power becomes the control point load, and a null ergMode throws here
            // before any mode is recorded.
            _cyclingPowerKickrControlPoint.SetLoad(ergMode.Power);
            CurrentTrainerMode = ergMode;
        }

        public void SetStandardMode(IStandardMode standardMode)
        {
            _cyclingPowerKickrControlPoint.SetStandardMode(standardMode.Level);
            CurrentTrainerMode = standardMode;
        }

        public void SetResistanceMode(IResistanceMode resistanceMode)
        {
            _cyclingPowerKickrControlPoint.SetResistanceMode(resistanceMode.Scale);
            CurrentTrainerMode = resistanceMode;
        }

        public PowerMatch PowerMatch { get; set; }
        public int MatchOffset { get; set; }
        public ITrainerMode CurrentTrainerMode { get; private set; }
        /// <summary>
        /// Returns a new StandardMode instance on every read.
        /// </summary>
        public ITrainerMode DefaultTestMode => new StandardMode(StandardLevel.Four);
        public int TrainerTimeOffset => 1;

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // Mode changes are applied on the task pool rather than the caller's thread, and the
            // controller's current mode is re-read instead of taking the event value.
            yield return deviceController.TrainerModeChanged.ObserveOn(_deviceScheduler.GetTaskPoolScheduler()).Subscribe(_ => SetTrainerMode(deviceController.TrainerMode));
            // Readings go straight to the controller with no scheduler hop, unlike the mode
            // subscription above.
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
        }
    }
}
