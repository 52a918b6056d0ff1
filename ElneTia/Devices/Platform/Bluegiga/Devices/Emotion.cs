/*
 * Models a roller trainer that takes power, speed and cadence from one power measurement
 * characteristic and accepts resistance commands through a control point characteristic. A mode
 * change from the controller is moved onto the task pool and passed to SetTrainerMode. That method
 * hands the mode object this device through SetMode, records it as CurrentTrainerMode and
 * publishes it on TrainerModeChanged. The SetErgMode, SetStandardMode and SetResistanceMode
 * methods write to the control point and update CurrentTrainerMode without publishing.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
    public class Emotion : AbstractCyclingPower, ITrainerDevice, ICadenceDevice
    {
        private readonly CyclingPowerKickrControlPoint _cyclingPowerKickrControlPoint;
        /// <summary>
        /// Backs TrainerModeChanged, and only SetTrainerMode emits on it.
        /// </summary>
        private readonly ISubject<ITrainerMode> _trainerModeChangedSubject = new Subject<ITrainerMode>();

        public Emotion(string id, string name, DeviceService deviceService, IBluegigaAdapter hardwareConnector,
            IDeviceScheduler deviceScheduler) :
            base(id, name, deviceService, hardwareConnector, SensorType.Other, DeviceCategory.Trainer, deviceScheduler
            )
        {
            // Uses the base WheelCircumference as it stands, with no scaling applied.
            CyclingPowerMeasurement = new CyclingPowerMeasurement(WheelCircumference, false);
            CyclingPowerMeasurement.SpeedUpdated.Subscribe(speed => SpeedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed)));
            CyclingPowerMeasurement.CadenceUpdated.Subscribe(cadence => CadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence)));
            // Power is forwarded as reported, with no clamping of negative values.
            CyclingPowerMeasurement.PowerUpdated.Subscribe(power => PowerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(this, power)));
            _cyclingPowerKickrControlPoint = new CyclingPowerKickrControlPoint();

            Characteristics = new List<ICharacteristic>
            {
                CyclingPowerMeasurement,
                _cyclingPowerKickrControlPoint
            };
        }

        public ushort DefaultErgPower => 60;
        /// <summary>
        /// Builds a new array on every read, so callers cannot alter a shared list.
        /// </summary>
        public TrainerMode[] SupportedModes => new[] { TrainerMode.Erg, TrainerMode.Standard, TrainerMode.Resistance };

        public void SetTrainerMode(ITrainerMode trainerMode)
        {
            // A null mode is ignored, leaving CurrentTrainerMode unchanged and nothing published.
            if (trainerMode == null)
            {
                return;
            }

            // The mode is applied before it is recorded and published, so subscribers see it only
            // after SetMode has returned.
            trainerMode.SetMode(this);
            CurrentTrainerMode = trainerMode;
            _trainerModeChangedSubject.OnNext(trainerMode);
        }

        public IObservable<ITrainerMode> TrainerModeChanged => _trainerModeChangedSubject;

        public void SetErgMode(IErgMode ergMode)
        {
            // The erg target power is sent to the control point as the load.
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
        /// Returns a new StandardMode instance on each access.
        /// </summary>
        public ITrainerMode DefaultTestMode => new StandardMode(StandardLevel.Four);

        public int TrainerTimeOffset => 1;

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // The notification is used only as a trigger. The mode is read from
            // deviceController.TrainerMode, and control point writes run on the task pool
            // scheduler.
            yield return deviceController.TrainerModeChanged.ObserveOn(_deviceScheduler.GetTaskPoolScheduler())
                .Subscribe(_ => SetTrainerMode(deviceController.TrainerMode));
            // Cadence is published on CadenceUpdated and forwarded to the controller here.
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
        }
    }
}
