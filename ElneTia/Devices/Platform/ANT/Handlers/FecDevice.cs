/*
 * Models an ANT+ fitness-equipment trainer. Incoming data pages go to page handlers, which call
 * back into UpdatePower, UpdateSpeed, UpdateCadence and the calibration methods. Those push values
 * through Rx subjects that SubscribeToSubjects wires to the device controller and a data monitor.
 * Outgoing control (erg target, resistance, rider weight, spindown) is built as ANT commands for
 * the device's tracked channel and put on the shared command queue. SubscribeToCommand hooks each
 * command to reconnect after retries run out and to report how long the transmit failure lasted.
 * The first manufacturer data page picks a product behavior that adjusts power, decides
 * calibration support and supplies the default test mode.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks.Dataflow;
using ElneTia.Devices;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.Interfaces.WellKnown;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Devices.Extensions;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.HAL.ANT.ProductDifferences;
using ElneTia.Devices.Platform.ANT.Commands;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Pages;
using ElneTia.Devices.Platform.ANT.Pages.CalibrationPages;
using ElneTia.Interfaces;
using ElneTia.Shared.Services;
using ElneTia.Shared.Services.Interfaces.Enums;
using ElneTia.Shared.Services.TrackedActions;

namespace ElneTia.Devices.Platform.ANT.Handlers
{
	public class FecDevice : AbstractAntNonAndroidDevice, IUpdatablePowerDevice, IPowerDevice, IDevice, IUpdatableCadenceDevice, ICadenceDevice, IFecCalibratable, ISpindownCalibratable, IOffsetCalibratable, ICalibratable, ISpeedCalibratable, ISpeedDevice, IHasWheelCircumference, ITrainerDevice, IRequiresRiderWeight
	{
		private readonly ISubject<IDeviceUpdate<ICadenceDevice, int?>> _cadenceUpdatedSubject = new Subject<IDeviceUpdate<ICadenceDevice, int?>>();

		/// <summary>
		/// Counts user configuration commands queued by this instance; Tacx trainers are sent one
		/// only.
		/// </summary>
		private int _userConfigTxCount;

		private readonly IActionTracker _actionTracker;

		private ManufacturerDataPageContent? _manufacturerData;

		private DateTime? _transmissionErrorStartTime;

		/// <summary>
		/// Speed last reported by a calibration status page, 32 until the first one arrives;
		/// changes of 0.001 or less are not published.
		/// </summary>
		private float _calibrationReadySpeed = 32f;

		private readonly ISubject<float> _calibrationReadySpeedSubject = new Subject<float>();

		protected readonly ISubject<bool> IsCalibrationReadySubject = new Subject<bool>();

		protected readonly ISubject<IFecCalibrationResult> CalibrationFailureSubject = new Subject<IFecCalibrationResult>();

		protected readonly ISubject<IFecCalibrationResult> CalibrationCompletedSubject = new Subject<IFecCalibrationResult>();

		private readonly ISubject<IObservable<ISpindownUpdate>> _spindownRequested = new Subject<IObservable<ISpindownUpdate>>();

		private readonly ISubject<ITrainerMode> _trainerModeChangedSubject = new Subject<ITrainerMode>();

		private readonly ISubject<IDeviceUpdate<IPowerDevice, int?>> _powerUpdatedSubject = new Subject<IDeviceUpdate<IPowerDevice, int?>>();

		private readonly ISubject<bool> _isCalibratingChangedSubject = new Subject<bool>();

		private bool _isCalibrating;

		/// <summary>
		/// Sent as the rider weight until RiderWeight is given a nonzero value.
		/// </summary>
		private double _riderWeight = 75.0;

		/// <summary>
		/// Stays Default until manufacturer data arrives, so power adjustment and test mode use the
		/// default behavior until then.
		/// </summary>
		private IProductBehavior _productSpecific = ProductBehaviors.Default;

		public ISubject<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdatedSubject { get; } = new Subject<IDeviceUpdate<ISpeedDevice, double?>>();

		public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => _cadenceUpdatedSubject;

		public string SourceString => "Smart Trainer (ANT+ FEC)";

		public double WheelCircumference { get; set; }

		public override void HandlePage(AntResponse antResponse, byte[] dataPayload)
		{
			// Uses the first handler whose CanHandle accepts the response and the page number in
			// byte 0, so the handler added first in the constructor takes priority; unmatched
			// pages are dropped and an empty payload throws.
			PageHandlers.FirstOrDefault((IPageHandler h) => h.CanHandle(antResponse, dataPayload[0]))?.Handle(antResponse, dataPayload, this);
		}

		public FecDevice(SharedCreationParameters sharedParams, string id)
			: base(sharedParams, id, "ANT+ Trainer", SensorType.SmartTrainer, DeviceCategory.Trainer, true)
		{
			_actionTracker = sharedParams.ActionTracker;
			WheelCircumference = SpeedDeviceConstants.DefaultWheelCircumference;
			PageHandlers.Add(new FecPageHandler());
			PageHandlers.Add(new CalibrationPageHandler());
			// Only the first manufacturer data page is taken, so later pages never change the
			// selected behavior; DeviceInformationChanged is raised so listeners see the new
			// manufacturer details.
			ManufacturerData.FirstAsync().Subscribe(delegate(ManufacturerDataPageContent md)
			{
				_manufacturerData = md;
				_productSpecific = ProductBehaviors.Find(md);
				TrackingLastFileLogger.Log("IProductBehavior of type " + _productSpecific.GetType().Name + " selected.", GetType().Name);
				DeviceInformationChangedSubject.OnNext(DeviceInformation);
			});
		}

		protected override void OnLeavingConnectedState()
		{
			base.OnLeavingConnectedState();
			// Dropping out of Connected mid-calibration reports failure with a null result, so a
			// pending spindown sees SpindownFailure and completes.
			if (IsCalibrating)
			{
				DoCalibrationFailure(null);
			}
		}

		protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
		{
			// This iterator runs lazily, so the monitor is created and stored only when
			// enumerated, and it must exist before the next three lines subscribe it to power,
			// speed and cadence.
			yield return base.DeviceDataMonitor = new DeviceDataMonitor(this, _actionTracker);
			yield return PowerUpdated.Subscribe(base.DeviceDataMonitor.Updated);
			yield return SpeedUpdated.Subscribe(base.DeviceDataMonitor.Updated);
			yield return CadenceUpdated.Subscribe(base.DeviceDataMonitor.Updated);
			// The mode is applied on a task-pool scheduler, so queuing the trainer command does
			// not run on the thread that raised TrainerModeChanged.
			yield return deviceController.TrainerModeChanged.ObserveOn(_deviceScheduler.GetTaskPoolScheduler()).Subscribe(delegate
			{
				SetTrainerMode(deviceController);
			});
			yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
			yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
			yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
		}

		internal void DoCalibrationSuccess(IFecCalibrationResult? result)
		{
			// A success after a cancel or failure is ignored, so a late response cannot overwrite
			// Offset; ready goes false before the offset is stored and completion is published.
			if (IsCalibrating)
			{
				IsCalibrationReadySubject.OnNext(false);
				IsCalibrating = false;
				OnCalibrationSuccess(result);
				CalibrationCompletedSubject.OnNext(result);
			}
		}

		public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated => SpeedUpdatedSubject;

		public float CalibrateReadySpeed => _calibrationReadySpeed;

		public IObservable<float> CalibrateReadySpeedChanged => _calibrationReadySpeedSubject;

		public void DoCalibrationRequestResponse(byte[] dataPayload)
		{
			if (IsCalibrating)
			{
				// Any status other than Failure is treated as success.
				FecCalibrationRequestResponse fecCalibrationRequestResponse = new FecCalibrationRequestResponse(dataPayload);
				if (fecCalibrationRequestResponse.Status == CalibrationStatus.Failure)
				{
					DoCalibrationFailure(fecCalibrationRequestResponse);
				}
				else
				{
					DoCalibrationSuccess(fecCalibrationRequestResponse);
				}
				IsCalibrating = false;
			}
		}

		public void DoCalibrationStatus(byte[] dataPayload)
		{
			FecCalibrationStatus fecCalibrationStatus = new FecCalibrationStatus(dataPayload);
			// Example: ready speed 32 and a status of 32.0005 publishes nothing; a status of 30
			// stores and publishes 30.
			if (!(Math.Abs(_calibrationReadySpeed - fecCalibrationStatus.Speed) < 0.001f))
			{
				_calibrationReadySpeed = fecCalibrationStatus.Speed;
				_calibrationReadySpeedSubject.OnNext(_calibrationReadySpeed);
			}
		}

		public IObservable<IObservable<ISpindownUpdate>> SpindownRequested => _spindownRequested;

		public IObservable<ISpindownUpdate> RequestSpindown()
		{
			byte? channelFor = AntChannelTracker.GetChannelFor(base.Id);
			// With no channel, a delayed failure is returned and still published on
			// SpindownRequested, and IsCalibrating is left unchanged.
			if (!channelFor.HasValue)
			{
				TrackingLastFileLogger.Log("RequestSpindown will fail since the device has no channel.", GetType().Name);
				IObservable<ISpindownUpdate> observable = SpindownUtil.CreateDelayedSpindownFailure(_deviceScheduler);
				_spindownRequested.OnNext(observable);
				return observable;
			}
			IsCalibrating = true;
			// Replay(1) plus the immediate Connect queues the command now instead of at first
			// subscription, and a late subscriber still gets the latest update. The sequence is
			// Requested, then InProgress on command success, then Completed with a result, or
			// OnError if the command errors.
			IConnectableObservable<ISpindownUpdate> connectableObservable = Observable.Create(delegate(IObserver<ISpindownUpdate> observer)
			{
				FecCalibrateCommand fecCalibrateCommand = new FecCalibrateCommand(channelFor.Value, AntConnector, AntHardwareConnector);
				// Hooked before the command is queued so retry-exhaustion handling is in place for
				// its first send.
				SubscribeToCommand(fecCalibrateCommand);
				observer.OnNext(new SpindownUpdate
				{
					Status = SpindownUpdateStatus.Requested
				});
				IDisposable success = fecCalibrateCommand.Success.Subscribe(delegate
				{
					IsCalibrationReadySubject.OnNext(true);
					observer.OnNext(new SpindownUpdate
					{
						Status = SpindownUpdateStatus.InProgress
					});
				});
				IDisposable error = fecCalibrateCommand.Error.Subscribe(delegate
				{
					IsCalibrating = false;
					observer.OnError(new CalibrationRequestFailedException());
				});
				// Amb takes whichever of the completed or failure streams fires first, and
				// FirstAsync stops after that single result.
				IDisposable completed = (from result in Observable.Amb(SpindownCompleted, SpindownFailure).FirstAsync()
					select new SpindownUpdate
					{
						Result = result,
						Status = SpindownUpdateStatus.Completed
					}).Subscribe(delegate(SpindownUpdate result)
				{
					observer.OnNext(result);
					observer.OnCompleted();
				});
				// Queued only after all three subscriptions exist, so no command notification is
				// missed.
				ANTCommandQueue.Enqueue(fecCalibrateCommand);
				// Disposing detaches the three inner subscriptions.
				return Disposable.Create(delegate
				{
					success.Dispose();
					error.Dispose();
					completed.Dispose();
				});
			}).Replay(1);
			connectableObservable.Connect();
			_spindownRequested.OnNext(connectableObservable);
			return connectableObservable;
		}

		public void CancelSpindown()
		{
		}

		public void Calibrate()
		{
			// The returned observable is discarded; results arrive through CalibrationCompleted
			// and CalibrationFailure.
			RequestSpindown();
		}

		public void CancelCalibration()
		{
			// Publishes a failure with a null result whether or not a calibration is running.
			DoCalibrationFailure(null);
		}

		public bool? IsCalibrationSupported
		{
			get
			{
				// Null means unknown until manufacturer data has arrived.
				if (_manufacturerData == null)
				{
					return null;
				}
				return _productSpecific.IsCalibrationSupported(_manufacturerData);
			}
		}

		public ushort DefaultErgPower => 50;

		private void SetTrainerMode(IDeviceController deviceController)
		{
			// Mirrors the controller's mode; if the controller has none, it is given a 50 W erg
			// mode instead.
			CurrentTrainerMode = deviceController.TrainerMode;
			if (CurrentTrainerMode != null)
			{
				SetTrainerMode(CurrentTrainerMode);
			}
			else
			{
				deviceController.TrainerMode = new ErgMode(DefaultErgPower);
			}
		}

		public void SetTrainerMode(ITrainerMode trainerMode)
		{
			if (trainerMode != null)
			{
				// TrainerModeChanged is raised only after the mode has applied itself to this
				// device.
				trainerMode.SetMode(this);
				_trainerModeChangedSubject.OnNext(trainerMode);
			}
		}

		public IObservable<ITrainerMode> TrainerModeChanged => _trainerModeChangedSubject;

		public ITrainerMode? CurrentTrainerMode { get; internal set; }

		public ITrainerMode? DefaultTestMode => _productSpecific.DefaultTestMode(_manufacturerData);

		public int TrainerTimeOffset => 2;

		public void SetErgMode(IErgMode mode)
		{
			byte? channelFor = AntChannelTracker.GetChannelFor(base.Id);
			// Without a channel nothing is sent and CurrentTrainerMode keeps its previous value.
			if (channelFor.HasValue)
			{
				CurrentTrainerMode = mode;
				// Power is sent in quarter-watt units, e.g. 200 W becomes 800.
				FecErgModeCommand fecErgModeCommand = new FecErgModeCommand(channelFor.Value, AntConnector, AntHardwareConnector)
				{
					TargetPower = (ushort)(mode.Power * 4)
				};
				SubscribeToCommand(fecErgModeCommand);
				ANTCommandQueue.Enqueue(fecErgModeCommand);
			}
		}

		public void SetStandardMode(IStandardMode mode)
		{
		}

		public void SetResistanceMode(IResistanceMode mode)
		{
			byte? channelFor = AntChannelTracker.GetChannelFor(base.Id);
			if (channelFor.HasValue)
			{
				CurrentTrainerMode = mode;
				// Example: a Scale of 0.5 gives 0.5 × 2 × 100 = 100.
				FecResistanceModeCommand fecResistanceModeCommand = new FecResistanceModeCommand(channelFor.Value, AntConnector, AntHardwareConnector)
				{
					TotalResistance = mode.Scale * 2f * 100f
				};
				SubscribeToCommand(fecResistanceModeCommand);
				ANTCommandQueue.Enqueue(fecResistanceModeCommand);
			}
		}

		public void UpdateCadence(int? cadence)
		{
			// Cadence is suppressed for PowerBeam Pro devices.
			if (!DeviceInformation.IsPowerBeamPro())
			{
				_cadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence));
			}
		}

		public void UpdatePower(int? power)
		{
			// Power is adjusted by the product behavior even before manufacturer data is known,
			// but is published only while connected; speed has no such gate.
			int? adjustedPower = _productSpecific.Power(_manufacturerData, power);
			if (State == DeviceState.Connected)
			{
				_powerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(this, adjustedPower));
			}
		}

		public void UpdateSpeed(double? speed)
		{
			SpeedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed));
		}

		public PowerMatch PowerMatch { get; set; }

		public int MatchOffset { get; set; }

		/// <summary>
		/// Each access builds a new array.
		/// </summary>
		public TrainerMode[] SupportedModes => new TrainerMode[2]
		{
			TrainerMode.Erg,
			TrainerMode.Standard
		};

		public override ushort Period => 8192;

		public override void RegisterController(IDeviceController deviceController)
		{
			base.RegisterController(deviceController);
			// Applies the controller's trainer mode as soon as the controller is registered.
			SetTrainerMode(deviceController);
		}

		/// <summary>
		/// Both calibration streams are mapped to spindown results so RequestSpindown can race
		/// them.
		/// </summary>
		public IObservable<ISpindownResult> SpindownCompleted => from result in FecCalibrationCompleted
		select SpindownResultFactory.Create(result);

		public IObservable<ISpindownResult> SpindownFailure => from result in FecCalibrationFailure
		select SpindownResultFactory.Create(result);

		public IObservable<IFecCalibrationResult> FecCalibrationCompleted => CalibrationCompletedSubject;

		public IObservable<IFecCalibrationResult> FecCalibrationFailure => CalibrationFailureSubject;

		public double RiderWeight
		{
			get
			{
				return _riderWeight;
			}
			set
			{
				// Zero is ignored and the previous weight is kept; any other value is stored and
				// sent.
				if (!(value == 0.0))
				{
					_riderWeight = value;
					UpdateUserConfiguration();
				}
			}
		}

		public void UpdateUserConfiguration()
		{
			if (base.State != DeviceState.Connected)
			{
				return;
			}
			// For Tacx trainers, once one configuration has been sent, later weight changes are
			// not transmitted; the counter is never reset here.
			if (_userConfigTxCount > 0 && (_manufacturerData?.IsTacx()).GetValueOrDefault())
			{
				return;
			}
			byte? channelFor = AntChannelTracker.GetChannelFor(base.Id);
			if (channelFor.HasValue)
			{
				FecUserConfigurationCommand fecUserConfigurationCommand = new FecUserConfigurationCommand(channelFor.Value, AntConnector, AntHardwareConnector)
				{
					Weight = _riderWeight
				};
				SubscribeToCommand(fecUserConfigurationCommand);
				ANTCommandQueue.Enqueue(fecUserConfigurationCommand);
				// Counted only when a command was actually queued, so a missing channel does not
				// use up the single Tacx send.
				_userConfigTxCount++;
			}
		}

		private void SubscribeToCommand(IANTCommand command)
		{
			// The first success after a retry-exhaustion reports one tracked event with
			// manufacturer details and the outage duration, then clears the start time so it is
			// reported only once.
			command.Success.Subscribe(delegate
			{
				if (_transmissionErrorStartTime.HasValue)
				{
					FecTransmitFailureData fecTransmitFailureData = new FecTransmitFailureData
					{
						NetworkType = Network.ToString(),
						HardwareRevision = _manufacturerData?.HardwareRevision,
						ModelNumber = _manufacturerData?.ModelNumber,
						ManufacturerId = _manufacturerData?.ManufacturerId,
						DeviceId = base.Id,
						DeviceName = base.Name,
						StartTime = _transmissionErrorStartTime.Value,
						Duration = DateTime.UtcNow - _transmissionErrorStartTime.Value
					};
					_actionTracker.Track(new FecTransmitFailure(JsonConvert.SerializeObject(fecTransmitFailureData)));
					_transmissionErrorStartTime = null;
				}
			});
			// Only RetryCountExceeded errors trigger reconnection; other command errors are
			// ignored here.
			command.Error.Where((IANTCommand c) => c.ErrorType == AntCommandErrorType.RetryCountExceeded).Subscribe(delegate
			{
				_transmissionErrorStartTime = DateTime.UtcNow;
				TrackingLastFileLogger.LastInstance?.WriteLine("Retry count exceeded. Attempting to reconnect.", "FecDevice");
				// The wait for Disconnected is subscribed before Disconnect is called so the
				// transition cannot be missed, and Connect runs once on it.
				DeviceStateChanged.Where((IDevice d) => d.State == DeviceState.Disconnected).FirstAsync().Subscribe(delegate
				{
					Connect();
				});
				Disconnect();
			});
		}

		public IObservable<bool> IsCalibrationReady => IsCalibrationReadySubject;

		internal void DoCalibrationFailure(IFecCalibrationResult? result)
		{
			// Unlike the success path, this runs whether or not IsCalibrating is set.
			IsCalibrationReadySubject.OnNext(false);
			IsCalibrating = false;
			CalibrationFailureSubject.OnNext(result);
		}

		public IObservable<ICalibrationResult> CalibrationFailure => CalibrationFailureSubject;

		public IObservable<ICalibrationResult> CalibrationCompleted => CalibrationCompletedSubject;

		protected virtual void OnCalibrationSuccess(IFecCalibrationResult? result)
		{
			// Records the calibration time in UTC and takes the offset from the result.
			LastCalibration = DateTime.UtcNow;
			Offset = result.Offset;
		}

		public virtual IObservable<IDeviceUpdate<IPowerDevice, int?>> PowerUpdated => _powerUpdatedSubject;

		public bool IsCalibrating
		{
			get
			{
				return _isCalibrating;
			}
			set
			{
				if (_isCalibrating != value)
				{
					// Notifies only on change, publishing the newly assigned value.
					_isCalibratingChangedSubject.OnNext(_isCalibrating = value);
				}
			}
		}

		public IObservable<bool> IsCalibratingChanged => _isCalibratingChangedSubject;

		public DateTime LastCalibration { get; protected set; }

		public int? Offset { get; set; }
	}
}
