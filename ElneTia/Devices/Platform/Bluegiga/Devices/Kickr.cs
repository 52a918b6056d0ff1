/*
 * Drives a smart trainer through three Bluetooth characteristics. The constructor wires up a power
 * measurement characteristic and two control points, and re-publishes the parsed speed, power and
 * cadence through the base class's update subjects. The controller's mode and tilt streams are
 * turned into control-point writes. Modes are applied by double dispatch: SetTrainerMode lets the
 * mode call back SetErgMode, SetStandardMode or SetResistanceMode. Calibration is a spindown:
 * RequestSpindown sets IsCalibrating and returns a replayed stream of Requested, InProgress and
 * Completed updates. Control-point results end that stream through DoCalibrationComplete or
 * DoCalibrationFailure, which share the same subjects.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;
using Observable = System.Reactive.Linq.Observable;
using Unit = System.Reactive.Unit;
using DeviceController = ElneTia.Devices.Client.DeviceController;
using IDeviceScheduler = ElneTia.Devices.Client.Interfaces.IDeviceScheduler;
using IBluegigaAdapter = ElneTia.Devices.Platform.Bluegiga.Interfaces.IBluegigaAdapter;
using DeviceService = ElneTia.Devices.Client.DeviceService;
using ICalibratable = ElneTia.Devices.Client.Interfaces.Devices.ICalibratable;
using ICalibrationResult = ElneTia.Devices.Client.Interfaces.Devices.ICalibrationResult;
using IErgMode = ElneTia.Devices.Client.Interfaces.Devices.IErgMode;
using IHasWheelCircumference = ElneTia.Devices.Client.Interfaces.Devices.IHasWheelCircumference;
using IOffsetCalibratable = ElneTia.Devices.Client.Interfaces.Devices.IOffsetCalibratable;
using IPowerDevice = ElneTia.Devices.Client.Interfaces.Devices.IPowerDevice;
using IResistanceMode = ElneTia.Devices.Client.Interfaces.Devices.IResistanceMode;
using ISpeedCalibratable = ElneTia.Devices.Client.Interfaces.Devices.ISpeedCalibratable;
using ISpeedDevice = ElneTia.Devices.Client.Interfaces.Devices.ISpeedDevice;
using ISpindownCalibratable = ElneTia.Devices.Client.Interfaces.Devices.ISpindownCalibratable;
using ISpindownResult = ElneTia.Devices.Client.Interfaces.Devices.ISpindownResult;
using ISpindownUpdate = ElneTia.Devices.Client.Interfaces.Devices.ISpindownUpdate;
using IStandardMode = ElneTia.Devices.Client.Interfaces.Devices.IStandardMode;
using ITiltDevice = ElneTia.Devices.Client.Interfaces.Devices.ITiltDevice;
using ITrainerDevice = ElneTia.Devices.Client.Interfaces.Devices.ITrainerDevice;
using ITrainerMode = ElneTia.Devices.Client.Interfaces.Devices.ITrainerMode;
using CalibrationStatus = ElneTia.Devices.Client.Interfaces.Devices.CalibrationStatus;
using PowerMatch = ElneTia.Devices.Client.Interfaces.Enum.PowerMatch;
using IScheduler = System.Reactive.Concurrency.IScheduler;
using SpindownResult = ElneTia.Devices.Client.SpindownResult;
using SpindownUpdate = ElneTia.Devices.Client.Interfaces.Devices.SpindownUpdate;
using SpindownUpdateStatus = ElneTia.Devices.Client.Interfaces.Devices.SpindownUpdateStatus;
using StandardMode = ElneTia.Devices.Client.TrainerModes.StandardMode;
using StandardLevel = ElneTia.Shared.Services.Interfaces.Enums.StandardLevel;
using TrainerMode = ElneTia.Shared.Services.Interfaces.Enums.TrainerMode;
using KickrControlPoint =
        ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics.CyclingPowerKickrControlPoint;
using WahooAdvancedFitnessMachineControlPoint =
        ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics.WahooAdvancedFitnessMachineControlPoint;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{

	public partial class Kickr : AbstractCyclingPower, ITrainerDevice, ISpindownCalibratable, IOffsetCalibratable,
		ISpeedCalibratable, IHasWheelCircumference, ITiltDevice
	{

		/// <summary>
		/// Emits each non-null mode after SetTrainerMode has applied it; exposed as
		/// TrainerModeChanged.
		/// </summary>
		private readonly ISubject<ITrainerMode> _trainerModeChangedSubject;
		/// <summary>
		/// Publishes every replayed spindown stream made by RequestSpindown, so other listeners can
		/// follow a spindown that someone else started.
		/// </summary>
		private readonly ISubject<IObservable<ISpindownUpdate>> _spindownRequested;

		/// <summary>
		/// Backing field for IsCalibrating; write it through the property so that
		/// IsCalibratingChanged fires.
		/// </summary>
		bool _isCalibrating;
		private readonly ISubject<bool> _isCalibratingChangedSubject;
		/// <summary>
		/// Each of these two subjects is exposed twice, as a calibration observable and as a
		/// spindown observable, so one result reaches listeners of both interfaces.
		/// </summary>
		private readonly ISubject<ISpindownResult> _calibrationCompletedSubject;
		private readonly ISubject<ISpindownResult> _calibrationFailureSubject;
		/// <summary>
		/// Relays the control point's readiness, and is forced to false whenever calibration
		/// completes or fails.
		/// </summary>
		private readonly ISubject<bool> _isCalibrationReady;

		private readonly KickrControlPoint _cyclingPowerKickrControlPoint;
		private readonly WahooAdvancedFitnessMachineControlPoint _advancedFitnessMachineControlPoint;

	    /// <summary>
	    /// Controller events are observed on this scheduler before they write to the control
	    /// points.
	    /// </summary>
	    private readonly IScheduler _eventLoopScheduler;

		public Kickr(string id, string name, DeviceService deviceService, IBluegigaAdapter hardwareConnector, IDeviceScheduler deviceScheduler)
			: base(id, name, deviceService, hardwareConnector, SensorType.KickrTrainer, DeviceCategory.Trainer, deviceScheduler)
		{
			_trainerModeChangedSubject = new Subject<ITrainerMode>();
			_spindownRequested = new Subject<IObservable<ISpindownUpdate>>();
			_isCalibratingChangedSubject = new Subject<bool>();
			_calibrationCompletedSubject = new Subject<ISpindownResult>();
			_calibrationFailureSubject = new Subject<ISpindownResult>();
			_isCalibrationReady = new Subject<bool>();
			SupportedModes = new[] { TrainerMode.Erg, TrainerMode.Standard, TrainerMode.Resistance, TrainerMode.SmartResistance };
			_eventLoopScheduler = deviceScheduler.GetEventLoopScheduler();

			// WheelCircumference is read once, at construction. The measurement's speed, power and
			// cadence streams are forwarded through the Send helpers.
			CyclingPowerMeasurement = new CyclingPowerMeasurement(WheelCircumference);
			CyclingPowerMeasurement.SpeedUpdated.Subscribe(SendSpeedUpdate);
			CyclingPowerMeasurement.PowerUpdated.Subscribe(SendPowerUpdate);
			CyclingPowerMeasurement.CadenceUpdated.Subscribe(SendCadenceUpdate);

			_cyclingPowerKickrControlPoint = new KickrControlPoint();
			// Spindown results from the control point settle the calibration through
			// ProcessSpindownResult.
			_cyclingPowerKickrControlPoint.SpindownResultResult.Subscribe(ProcessSpindownResult);
			_cyclingPowerKickrControlPoint.IsCalibrationReady.Subscribe(_isCalibrationReady.OnNext);
			_advancedFitnessMachineControlPoint = new WahooAdvancedFitnessMachineControlPoint();

			Characteristics = new List<ICharacteristic>
			{
				CyclingPowerMeasurement,
				_cyclingPowerKickrControlPoint,
				_advancedFitnessMachineControlPoint
			};
		}

		/// <summary>
		/// Losing the connection mid-calibration counts as a failure: listeners get a failed
		/// result, IsCalibrating returns to false, and a pending spindown stream waiting on
		/// SpindownFailure completes.
		/// </summary>
		protected override void OnLeavingConnectedState()
		{
			base.OnLeavingConnectedState();
			if (IsCalibrating)
			{
				DoCalibrationFailure();
			}
		}

		public ushort DefaultErgPower => 50;

	    /// <summary>
	    /// A null mode is ignored and no listener is notified. Otherwise SetMode calls back one of
	    /// the Set*Mode methods, which already assigns CurrentTrainerMode, before the mode is
	    /// re-assigned and broadcast.
	    /// </summary>
	    public void SetTrainerMode(ITrainerMode trainerMode)
		{
			if (trainerMode == null)
			{
				return; 
			}
			trainerMode.SetMode(this);
			CurrentTrainerMode = trainerMode;

            _trainerModeChangedSubject.OnNext(trainerMode);
        }

	    public IObservable<ITrainerMode> TrainerModeChanged => _trainerModeChangedSubject;

	    /// <summary>
	    /// Writes the mode's Power straight to the control point, with no range check here.
	    /// </summary>
	    public void SetErgMode(IErgMode ergMode)
		{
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

		/// <summary>
		/// Tilt initialisation is a target tilt of zero on the advanced fitness machine control
		/// point.
		/// </summary>
		public void InitializeTilt()
		{
			SetTargetTilt(0);
		}

		public void SetTargetTilt(double tilt)
		{
			_advancedFitnessMachineControlPoint.SetTargetTilt(tilt);
		}

		public PowerMatch PowerMatch { get; set; }
		public int MatchOffset { get; set; }
		public TrainerMode[] SupportedModes { get; }
		public ITrainerMode CurrentTrainerMode { get; private set; }

		/// <summary>
		/// Each read returns a new StandardMode at level One.
		/// </summary>
		public ITrainerMode DefaultTestMode => new StandardMode(StandardLevel.One);

		public int TrainerTimeOffset => 1;

		/// <summary>
		/// Order matters: readiness goes false, then the flag clears (raising
		/// IsCalibratingChanged), then LastCalibration (UTC) and Offset are stored before the
		/// completed subject emits. Subscribers to CalibrationCompleted therefore already see the
		/// new values.
		/// </summary>
		internal void DoCalibrationComplete(ISpindownResult result)
		{
			_isCalibrationReady.OnNext(false);
			IsCalibrating = false;
			LastCalibration = DateTime.UtcNow;
			Offset = result.Offset;
			_calibrationCompletedSubject.OnNext(result);
		}

		/// <summary>
		/// Reports a result whose three numeric values are zero, with Failure status.
		/// LastCalibration and Offset keep their previous values.
		/// </summary>
		internal void DoCalibrationFailure()
		{
			_isCalibrationReady.OnNext(false);
			IsCalibrating = false;
			_calibrationFailureSubject.OnNext(new SpindownResult(0,0,0, CalibrationStatus.Failure));
		}

		/// <summary>
		/// A call made while calibrating is ignored. The stream returned by RequestSpindown is
		/// discarded here, but it is already connected, so it still runs and is published on
		/// SpindownRequested.
		/// </summary>
		public void Calibrate()
		{
			if (IsCalibrating)
			{
				return;
			}
			RequestSpindown();
		}

		/// <summary>
		/// Reports failure straight away, whether or not a calibration is running.
		/// </summary>
		public void CancelCalibration()
		{
			DoCalibrationFailure();
		}

		public IObservable<IObservable<ISpindownUpdate>> SpindownRequested => _spindownRequested;

	    public IObservable<ISpindownUpdate> RequestSpindown()
		{
			IsCalibrating = true;
			// The Create body runs once for each subscription to the source. Replay(1) followed by
			// Connect subscribes exactly once, so the spindown command is written a single time
			// however many callers subscribe.
			var spindownObservable =
					Observable.Create<ISpindownUpdate>(observer =>
						{
							// Requested is emitted right after the spindown command is written.
							_cyclingPowerKickrControlPoint.SetTrainerSpindownMode();
							observer.OnNext(
								new SpindownUpdate
								{
									Status = SpindownUpdateStatus.Requested
								});

							// Only the first true readiness value produces InProgress; false
							// values are filtered out.
							var calibrationReady = _cyclingPowerKickrControlPoint.IsCalibrationReady
								.Where(ready => ready)
								.FirstAsync()
								.Subscribe(_ =>
								{
									observer.OnNext(
										new SpindownUpdate
										{
											Status = SpindownUpdateStatus.InProgress
										});
								});

							// Amb follows whichever of completion or failure emits first. That
							// first result becomes the final Completed update, whose Result may
							// carry Failure status, and then the stream completes.
							var completed = SpindownCompleted.Amb(SpindownFailure)
								.FirstAsync()
								.Subscribe(result =>
								{
									observer.OnNext(
										new SpindownUpdate
										{
											Result = result,
											Status = SpindownUpdateStatus.Completed
										});
									observer.OnCompleted();
								});
							// Disposing the source subscription detaches both inner listeners.
							return System.Reactive.Disposables.Disposable.Create(() =>
							{
								calibrationReady.Dispose();
								completed.Dispose();
							});
						});
			// Replay(1) keeps only the latest update, so a late subscriber sees, for example,
			// InProgress but not Requested. Connect starts the flow even if nobody subscribes to
			// the returned stream.
			var replay = spindownObservable.Replay(1);
			replay.Connect();
			_spindownRequested.OnNext(replay);
			return replay;
		}

		public void CancelSpindown()
		{
		}

		public float CalibrateReadySpeed => 38.62f;

	    /// <summary>
	    /// Emits the constant CalibrateReadySpeed once and then completes.
	    /// </summary>
	    public IObservable<float> CalibrateReadySpeedChanged => Observable.Return(CalibrateReadySpeed);

	    /// <summary>
	    /// The setter emits only on a real change. The assignment inside OnNext stores the value
	    /// and then publishes it, so setting true twice emits once.
	    /// </summary>
	    public bool IsCalibrating
		{
			get => _isCalibrating;
		    set
			{
				if (_isCalibrating != value)
					_isCalibratingChangedSubject.OnNext(_isCalibrating = value);
			}
		}

		public IObservable<bool> IsCalibratingChanged => _isCalibratingChangedSubject;

	    public IObservable<ICalibrationResult> CalibrationCompleted => _calibrationCompletedSubject;
		public IObservable<ISpindownResult> SpindownCompleted => _calibrationCompletedSubject;
        public IObservable<ICalibrationResult> CalibrationFailure => _calibrationFailureSubject;
		public IObservable<ISpindownResult> SpindownFailure => _calibrationFailureSubject;
        public DateTime LastCalibration { get; private set; }
        public bool? IsCalibrationSupported => true;

        public IObservable<bool> IsCalibrationReady => _isCalibrationReady;
        public int? Offset { get; set; }

        /// <summary>
        /// Yields the subscriptions that link controller and trainer. Mode and tilt changes flow in
        /// on the event loop scheduler, with tilt commands delayed one second. Power, speed and
        /// cadence updates flow out to the controller. Because this is an iterator, nothing
        /// subscribes until the sequence is enumerated.
        /// </summary>
        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            yield return deviceController.TrainerModeChanged.ObserveOn(_eventLoopScheduler).Subscribe(_ =>
            {
                // Reads deviceController.TrainerMode at handling time instead of using the emitted
                // value.
                SetTrainerMode(deviceController.TrainerMode);
            });
            yield return deviceController.TiltChanged.ObserveOn(_eventLoopScheduler)
                .Delay(TimeSpan.FromSeconds(1)).Subscribe(SetTargetTilt);
            yield return deviceController.DoInitializeTilt.ObserveOn(_eventLoopScheduler).Delay(TimeSpan.FromSeconds(1)).Subscribe(_ =>
            {
                InitializeTilt();
            });
            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
        }

		/// <summary>
		/// Each value, possibly null, is wrapped by DeviceController's static generator with this
		/// device as its source before it is published.
		/// </summary>
		private void SendSpeedUpdate(double? speed) => SpeedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed));
		private void SendPowerUpdate(int? power) => PowerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(this, power));
		private void SendCadenceUpdate(int? cadence) => CadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence));

		/// <summary>
		/// Any status other than Success, not just Failure, ends calibration as a failure, and the
		/// result's values are then discarded.
		/// </summary>
		private void ProcessSpindownResult(ISpindownResult result)
		{
			if (result.Status == CalibrationStatus.Success)
			{
				DoCalibrationComplete(result);
			}
			else
			{
				DoCalibrationFailure();
			}
		}
	}
}
