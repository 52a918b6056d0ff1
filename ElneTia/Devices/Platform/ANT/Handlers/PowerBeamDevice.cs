/*
 * Incoming pages go to the first page handler that accepts them, and the handlers receive the
 * device so they can push power and speed into its public subjects; from there the updates flow to
 * the data monitor and the device controller. Calibration is tracked by a flag and a set of
 * subjects: RequestSpindown sets the flag and builds a status stream from the warm-up timer and
 * the result subjects, while CalibrationSuccess and CalibrationFailed clear readiness and the flag
 * and then publish a result. The same result subjects are projected as spindown results and as
 * generic calibration results, and losing the connection mid-calibration counts as a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.ANT.Commands;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Pages;
using ElneTia.Devices.Platform.ANT.Util;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.ANT.Handlers
{
    /// <summary>
    /// CycleOps PowerBeam Pro on the Saris ANT network: pages one and two carry encrypted speed and
    /// power, page three the trainer status, which drives calibration (warm-up, then roll-down) and
    /// otherwise has the control mode sent back on the encrypted reverse channel.
    /// </summary>
    public class PowerBeamDevice : AbstractAntNonAndroidDevice, IPowerDevice, ISpeedDevice, IPowerBeamCalibratable
    {
        private readonly IActionTracker _actionTracker;
        private readonly PowerBeamPageThreeHandler _pageThreeHandler;
        private readonly ISubject<IPowerBeamCalibrationResult> _calibrationCompletedSubject = new Subject<IPowerBeamCalibrationResult>();
        private readonly ISubject<IPowerBeamCalibrationResult> _calibrationFailureSubject = new Subject<IPowerBeamCalibrationResult>();
        /// <summary>
        /// A BehaviorSubject starting at false, so late subscribers see the current calibrating
        /// state at once.
        /// </summary>
        private readonly ISubject<bool> _isCalibratingChangedSubject = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Also a BehaviorSubject, so a screen that subscribes after warm-up is reported still sees
        /// ready.
        /// </summary>
        private readonly ISubject<bool> _isCalibrationReadySubject = new BehaviorSubject<bool>(false);
        private bool _isCalibrating;

        /// <summary>
        /// Public subjects, so code holding the device can push updates into them.
        /// </summary>
        public ISubject<IDeviceUpdate<IPowerDevice, int?>> PowerUpdatedSubject { get; } = new Subject<IDeviceUpdate<IPowerDevice, int?>>();
        public ISubject<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdatedSubject { get; } = new Subject<IDeviceUpdate<ISpeedDevice, double?>>();

        public PowerBeamDevice(SharedCreationParameters sharedParams, string id)
            : base(sharedParams, id, "PowerBeam Pro", SensorType.Power, DeviceCategory.Trainer, false)
        {
            _actionTracker = sharedParams.ActionTracker;
            // Kept in a field because its elapsed time and warm-up timer are exposed for
            // calibration.
            _pageThreeHandler = new PowerBeamPageThreeHandler(AntChannelTracker, AntConnector, AntHardwareConnector, ANTCommandQueue);
            // Handlers are tried in the order they are added, so this one gets the first chance at
            // any page both could claim.
            PageHandlers.Add(new PowerBeamPageOneAndTwoHandler());
            PageHandlers.Add(_pageThreeHandler);
        }

        /// <summary>Counter sent in (and encrypting) every reverse-channel message.</summary>
        public int RfCounter { get; set; }

        /// <summary>
        /// The same period is passed to the pairing command.
        /// </summary>
        public override ushort Period => 8182;

        public string SourceString => "PowerBeam Pro (ANT)";

        public double WheelCircumference { get; set; }

        public IObservable<IDeviceUpdate<IPowerDevice, int?>> PowerUpdated => PowerUpdatedSubject;

        public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated => SpeedUpdatedSubject;

        /// <summary>
        /// Its first value is taken as the sign that warm-up has begun.
        /// </summary>
        public IObservable<double> CalibrationTimeElapsed => _pageThreeHandler.TimeElapsed;

        public int WarmUpTimerSeconds => _pageThreeHandler.WarmUpTimerSeconds;

        /// <summary>
        /// Pairs on a Saris channel whose id is built from this device's Id, at this device's
        /// period.
        /// </summary>
        public override IANTCommand GetPairingCommand(IAntConnector antConnector, byte channel) => new PairSarisDeviceCommand(channel, antConnector, AntHardwareConnector)
        {
            ChannelId = new AntChannelId(Id),
            Period = Period,
        };

        public override void HandlePage(AntResponse antResponse, byte[] dataPayload)
        {
            // The first payload byte is the page number; a page no handler claims is dropped.
            PageHandlers.FirstOrDefault(h => h.CanHandle(antResponse, dataPayload[0]))?.Handle(antResponse, dataPayload, this);
        }

        /// <summary>
        /// The iterator is lazy, so DeviceDataMonitor is assigned by the first yield before the
        /// next two subscriptions read it.
        /// </summary>
        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            yield return DeviceDataMonitor = new DeviceDataMonitor(this, _actionTracker);
            yield return PowerUpdated.Subscribe(DeviceDataMonitor.Updated);
            yield return SpeedUpdated.Subscribe(DeviceDataMonitor.Updated);
            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
        }

        /// <summary>
        /// Sends the trainer its control mode again; no mode is selected while not calibrating.
        /// </summary>
        public void RefreshControlModeParameters(byte rfCounter)
        {
            var channel = AntChannelTracker.GetChannelFor(Id);
            // Without an open channel the device is not connected and nothing is sent.
            if (channel == null) return;

            // The plain message is eight bytes: the counter, then the mode in the upper four bits
            // of the second byte, then zeros; it is encrypted with the device number and the same
            // counter.
            ANTCommandQueue.Enqueue(new SarisReverseChannelCommand(channel.Value, AntConnector, AntHardwareConnector)
            {
                EncryptedData = PowerBeamEncryption.EncyptMessage(DeviceNumber, rfCounter,
                    new byte[] { rfCounter, (byte)((int)PowerBeamPageThreeHandler.PowerBeamOperatingMode.NoModeSelected << 4), 0, 0, 0, 0, 0, 0 })
            });
        }

        /// <summary>
        /// Readiness and the calibrating flag are cleared before the result is published, so
        /// IsCalibratingChanged fires first; a roll-down of 12500 ms is reported as 12.5 seconds.
        /// </summary>
        public void CalibrationSuccess(int rollDownMs)
        {
            _isCalibrationReadySubject.OnNext(false);
            IsCalibrating = false;
            LastCalibration = DateTime.UtcNow;
            _calibrationCompletedSubject.OnNext(new PowerBeamCalibrationResult { Updated = LastCalibration, Status = CalibrationStatus.Success, Time = rollDownMs / 1000f });
        }

        /// <summary>
        /// A failure carries no time and leaves LastCalibration unchanged.
        /// </summary>
        public void CalibrationFailed()
        {
            _isCalibrationReadySubject.OnNext(false);
            IsCalibrating = false;
            _calibrationFailureSubject.OnNext(new PowerBeamCalibrationResult { Updated = DateTime.UtcNow, Status = CalibrationStatus.Failure });
        }

        protected override void OnLeavingConnectedState()
        {
            base.OnLeavingConnectedState();
            // Failing here completes any open RequestSpindown stream instead of leaving it waiting
            // on a trainer that is gone.
            if (IsCalibrating) CalibrationFailed();
        }

        public bool IsCalibrating
        {
            get => _isCalibrating;
            private set
            {
                if (_isCalibrating != value)
                {
                    // Emits only on a real change, with the new value stored inside the call.
                    _isCalibratingChangedSubject.OnNext(_isCalibrating = value);
                }
            }
        }

        public IObservable<bool> IsCalibratingChanged => _isCalibratingChangedSubject;

        /// <summary>
        /// Calibration runs from the trainer's status pages once IsCalibrating is set.
        /// </summary>
        public void Calibrate()
        {
            // A call while already calibrating does nothing; the returned stream is dropped, but
            // it has already been started.
            if (!IsCalibrating) RequestSpindown();
        }

        /// <summary>
        /// Cancelling is reported as a failed calibration, with the failure result published.
        /// </summary>
        public void CancelCalibration() => CalibrationFailed();

        /// <summary>
        /// Emits Requested at once, InProgress when the trainer reports warm-up, then Completed with the
        /// result; Replay(1) with an immediate Connect starts it now.
        /// </summary>
        public IObservable<ISpindownUpdate> RequestSpindown()
        {
            // Set before the stream is built, so IsCalibratingChanged reports true at once.
            IsCalibrating = true;
            var spindown = Observable.Create<ISpindownUpdate>(observer =>
            {
                // Only the first elapsed-time value counts; it marks the trainer ready and reports
                // InProgress.
                var ready = CalibrationTimeElapsed.FirstAsync().Subscribe(_ =>
                {
                    _isCalibrationReadySubject.OnNext(true);
                    observer.OnNext(new SpindownUpdate { Status = SpindownUpdateStatus.InProgress });
                });
                // Amb follows whichever of success or failure arrives first, and FirstAsync keeps
                // one result before the stream completes.
                var completed = Observable.Amb(SpindownCompleted, SpindownFailure).FirstAsync().Subscribe(result =>
                {
                    observer.OnNext(new SpindownUpdate { Result = result, Status = SpindownUpdateStatus.Completed });
                    observer.OnCompleted();
                });
                // Emitted after both inner subscriptions exist; because of Replay(1), a later
                // subscriber sees only the latest status, not Requested.
                observer.OnNext(new SpindownUpdate { Status = SpindownUpdateStatus.Requested });
                // Disposing stops watching the timer and the results.
                return System.Reactive.Disposables.Disposable.Create(() =>
                {
                    ready.Dispose();
                    completed.Dispose();
                });
            }).Replay(1);
            // Connecting here starts the stream even if the caller never subscribes; the
            // connection is not kept for disposal.
            spindown.Connect();
            return spindown;
        }

        public void CancelSpindown() => CancelCalibration();

        public IObservable<IPowerBeamCalibrationResult> PowerBeamSpindownCompleted => _calibrationCompletedSubject;

        public IObservable<IPowerBeamCalibrationResult> PowerBeamSpindownFailure => _calibrationFailureSubject;

        /// <summary>
        /// Each raw result is turned into a spindown result as it passes, per subscriber.
        /// </summary>
        public IObservable<ISpindownResult> SpindownCompleted => _calibrationCompletedSubject.Select(SpindownResultFactory.Create);

        public IObservable<ISpindownResult> SpindownFailure => _calibrationFailureSubject.Select(SpindownResultFactory.Create);

        /// <summary>
        /// The generic calibration streams are the spindown streams under a wider type.
        /// </summary>
        public IObservable<ICalibrationResult> CalibrationCompleted => SpindownCompleted;

        public IObservable<ICalibrationResult> CalibrationFailure => SpindownFailure;

        /// <summary>
        /// Stays at the default DateTime until the first successful calibration.
        /// </summary>
        public DateTime LastCalibration { get; private set; }

        public bool? IsCalibrationSupported => true;

        public IObservable<bool> IsCalibrationReady => _isCalibrationReadySubject;

        public int? Offset { get; set; }

        public float CalibrateReadySpeed => 38.62f;

        /// <summary>
        /// The ready speed is fixed, so this stream emits it once and completes.
        /// </summary>
        public IObservable<float> CalibrateReadySpeedChanged => Observable.Return(CalibrateReadySpeed);
    }
}
