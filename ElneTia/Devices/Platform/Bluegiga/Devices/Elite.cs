/*
 * Models a trainer that reports power, speed and cadence through the cycling power measurement
 * characteristic and takes load commands through a separate control point. The constructor scales
 * the wheel circumference by name, wires the measurement streams into device updates with negative
 * power clamped to zero, and registers both characteristics. Mode changes arrive from a
 * DeviceController on the task pool and pass through SetTrainerMode. They are applied at once or,
 * for the RX name, limited to one send per three seconds by DelayMode under a lock. SetErgMode and
 * SetResistanceMode are where load values reach the control point.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.Interfaces.WellKnown;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
    public class Elite : AbstractCyclingPower, ITrainerDevice
    {
        public Elite(string deviceId, string name, DeviceService deviceService, IBluegigaAdapter hardwareConnector, IDeviceScheduler deviceScheduler)
            : base(deviceId, name, deviceService, hardwareConnector, SensorType.Trainer, DeviceCategory.Trainer, deviceScheduler)
        {
            // The measurement gets the adjusted value directly, and WheelCircumference is set to
            // the same value at the end of the constructor.
            var wheelCircumference = GetAdjustedCircumference(SpeedDeviceConstants.DefaultWheelCircumference);
            CyclingPowerMeasurement = new CyclingPowerMeasurement(wheelCircumference, false);
            CyclingPowerMeasurement.PowerUpdated
                .Subscribe(power => PowerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(this, power > 0 ? power : 0)));
            CyclingPowerMeasurement.SpeedUpdated
                .Subscribe(speed => SpeedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed)));
            CyclingPowerMeasurement.CadenceUpdated
                .Subscribe(cadence => CadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence)));

            _eliteControlPoint = new EliteControlPoint();

            Characteristics = new List<ICharacteristic>
            {
                CyclingPowerMeasurement,
                _eliteControlPoint
            };

            WheelCircumference = wheelCircumference;
        }

        public override void SetWheelCircumference(double value)
        {
            // Every new circumference goes through the same name rules as the constructor before
            // it reaches the base class.
            base.SetWheelCircumference(GetAdjustedCircumference(value));
        }

		/// <summary>
		/// Divides by 17.6 for TM and by 25.34 for RX or RM, and leaves other names unchanged. For
		/// example, 2105 becomes about 119.6 for TM and about 83.1 for RX.
		/// </summary>
		private double GetAdjustedCircumference(double cicrumference)
		{
			var adjustedCircumference = cicrumference;

			if (Name == "TM")
			{
				adjustedCircumference /= 17.6;
			}

			if (Name == "RX" || Name == "RM")
			{
				adjustedCircumference /= 25.34;
			}

			return adjustedCircumference;
		}

        public TrainerMode[] SupportedModes { get { return new[] { TrainerMode.Erg, TrainerMode.Resistance }; } }

        public ITrainerMode CurrentTrainerMode { get; private set; }

        /// <summary>
        /// DR starts tests in resistance mode at 0.1, and every other name starts at 0.5.
        /// </summary>
        public ITrainerMode DefaultTestMode => Name == "DR" ? (ITrainerMode)new ResistanceMode(0.1f) : new ResistanceMode(0.5f);

        public int TrainerTimeOffset => 1;

        public ushort DefaultErgPower => 50;

        public void SetTrainerMode(ITrainerMode trainerMode)
        {
            // A null mode is dropped without touching CurrentTrainerMode.
            if (trainerMode == null)
            {
                return;
            }

            // On the RX path TrainerModeChanged is not published; only the direct path below emits
            // it.
            if (Name == "RX")
            {
                DelayMode(trainerMode);
                return;
            }

            trainerMode.SetMode(this);
            CurrentTrainerMode = trainerMode;
            _trainerModeChangedSubject.OnNext(trainerMode);
        }

        public IObservable<ITrainerMode> TrainerModeChanged => _trainerModeChangedSubject;

        /// <summary>
        /// If the last send was under three seconds ago, the mode is stored as pending and one
        /// timer is scheduled for three seconds after that send. Later calls inside the window only
        /// replace the pending mode, so only the newest one is applied. For example, a send at 10.0
        /// s followed by a call at 11.0 s gives a 2 s timer that fires at 13.0 s.
        /// </summary>
        private void DelayMode(ITrainerMode trainerMode)
        {
            lock (_modeSyncRoot)
            {
                if (DateTime.UtcNow.AddSeconds(-3) < _lastModeSent)
                {
                    _lastMode = trainerMode;
                    if (_setLastModeCallback == null)
                    {
                        // The callback takes the same lock, clears the handle before applying the
                        // mode, and stamps a new send time, so the next call is throttled from
                        // that moment.
                        _setLastModeCallback = Observable.Timer(_lastModeSent - DateTime.UtcNow.AddSeconds(-3)).Subscribe(_ =>
                        {
                            lock (_modeSyncRoot)
                            {
                                _setLastModeCallback = null;
                                _lastMode.SetMode(this);
                                CurrentTrainerMode = _lastMode;
                                _lastModeSent = DateTime.UtcNow;
                            }
                        });
                    }

                    return;
                }

                // Outside the window any pending timer is cancelled, so a stale pending mode
                // cannot later overwrite this one.
                _setLastModeCallback?.Dispose();
                _setLastModeCallback = null;
                trainerMode.SetMode(this);
                CurrentTrainerMode = trainerMode;
                _lastModeSent = DateTime.UtcNow;
            }
        }

        public void SetErgMode(IErgMode ergMode)
        {
            // Only the Power value of the erg mode reaches the control point.
            _eliteControlPoint.SetLoad(ergMode.Power);
            CurrentTrainerMode = ergMode;
        }

        public void SetStandardMode(IStandardMode standardMode)
        {
        }

        public void SetResistanceMode(IResistanceMode resistanceMode)
        {
            _eliteControlPoint.SetResistanceMode(resistanceMode.Scale);
            CurrentTrainerMode = resistanceMode;
        }

        public PowerMatch PowerMatch { get; set; }

        public int MatchOffset { get; set; }

        public void LogSetTrainerMode(ITrainerMode trainerMode)
        {
        }

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // The emitted value is ignored; the current deviceController.TrainerMode is read when
            // the notification runs on the task pool scheduler.
            yield return deviceController.TrainerModeChanged.ObserveOn(_deviceScheduler.GetTaskPoolScheduler()).Subscribe(_ => SetTrainerMode(deviceController.TrainerMode));

            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
        }

        private readonly EliteControlPoint _eliteControlPoint;
        private ITrainerMode _lastMode;
        private IDisposable _setLastModeCallback;
        private readonly ISubject<ITrainerMode> _trainerModeChangedSubject = new Subject<ITrainerMode>();
        private readonly object _modeSyncRoot = new object();
        /// <summary>
        /// MinValue puts the first DelayMode call outside the three-second window, so it sends at
        /// once.
        /// </summary>
        private DateTime _lastModeSent = DateTime.MinValue;
    }
}
