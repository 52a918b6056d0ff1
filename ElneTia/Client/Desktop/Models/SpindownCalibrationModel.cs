/*
 * Runs spindown calibration on an ISpindownCalibratable device and reports the outcome through two
 * streams. The constructor mirrors device speed, state and ready speed onto change-notifying
 * properties on the main thread. Each non-null Speed also feeds the SpindownTimeout and raises the
 * recorded top speed. StartCalibration starts the timeout and requests a spindown. On a Completed
 * update it cleans up, then publishes to CalibrationFailure or saves the result and publishes to
 * CalibrationCompleted. A timeout trigger or an error on the request stream goes through
 * SpindownUnexpectedFailure, which cleans up and publishes a failure model.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ElneTia.Client.Desktop.Services;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Models
{
    public class SpindownCalibrationModel : ReactiveObject, ISpindownCalibrationModel, IDisposable
    {
        /// <summary>
        /// Dispose sets this to null, which is why every later use goes through the
        /// null-conditional operator.
        /// </summary>
        private SpindownTimeout _timeout;
        /// <summary>
        /// Holds the subscriptions of the current run; Dispose disposes it and sets it to null.
        /// </summary>
        private LifetimeManager _lifetimeManager = new LifetimeManager();
        /// <summary>
        /// Owns the timeout and its trigger subscription, and only Dispose releases it.
        /// </summary>
        private readonly LifetimeManager _timeoutLifetimeManager = new LifetimeManager();
        private readonly IAccessor _accessor;
        private readonly ISubject<SpindownResultModel> _calibrationCompleted = new Subject<SpindownResultModel>();
        /// <summary>
        /// Receives both failures reported by the device and failures raised locally by timeout or
        /// error; neither subject is ever completed.
        /// </summary>
        private readonly ISubject<SpindownResultModel> _calibrationFailure = new Subject<SpindownResultModel>();

        private readonly IFileLogger _fileLogger;
        private readonly DeviceModel _deviceModel;
        private readonly ISpindownCalibratable _device;
        private IDeviceModelService _deviceModelService;
        private bool _isRequestingCalibration;
        private DeviceState _state;
        /// <summary>
        /// Highest speed seen since the last StartCalibration, used only in the completion log
        /// line.
        /// </summary>
        private double _topSpeed;
        private double? _speed;
        private double _readySpeed;

        public SpindownCalibrationModel(IAccessor accessor, DeviceModel deviceModel)
        {
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));
            if (deviceModel == null) throw new ArgumentNullException(nameof(deviceModel));
            if (!(deviceModel.Device is ISpindownCalibratable))
                throw new ArgumentException("deviceModel.Device must be ISpindownCalibratable", nameof(deviceModel));

            _accessor = accessor;
            _fileLogger = _accessor.Get<IFileLogger>();
            _deviceModel = deviceModel;
            _device = (ISpindownCalibratable)deviceModel.Device;
            _timeout = new SpindownTimeout();
            // The trigger's string becomes the failure message. ObserveOn puts it on the main
            // thread, where the request stream's handlers also run.
            _timeout.SpindownTimeoutTriggered.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(SpindownUnexpectedFailure).RegisterWith(_timeoutLifetimeManager);
            // Registering the timeout itself means disposing this manager disposes the timeout
            // along with its subscription.
            _timeout.RegisterWith(_timeoutLifetimeManager);

            // Initial snapshot; later values arrive through CalibrateReadySpeedChanged. These
            // device subscriptions sit in neither lifetime manager, so Cleanup does not stop them
            // between runs.
            ReadySpeed = _device.CalibrateReadySpeed;
            _device.SpeedUpdated.ObserveOn(RxApp.MainThreadScheduler).Subscribe(speed => { Speed = speed.Value; });

            _device.DeviceStateChanged.ObserveOn(RxApp.MainThreadScheduler).Subscribe(d =>
            {
                State = d.State;
            });

            _device.CalibrateReadySpeedChanged.ObserveOn(RxApp.MainThreadScheduler).Subscribe(speed =>
            {
                ReadySpeed = speed;
            });

        }

        /// <summary>
        /// Resolved on first use, which is the first successful calibration, and then cached.
        /// </summary>
        private IDeviceModelService DeviceModelService =>
            _deviceModelService ?? (_deviceModelService = _accessor.Get<IDeviceModelService>());

        /// <summary>
        /// True from StartCalibration until the first update that is not InProgress, or until
        /// Cleanup.
        /// </summary>
        public bool IsRequestingCalibration
        {
            get => _isRequestingCalibration;
            private set => this.RaiseAndSetIfChanged(ref _isRequestingCalibration, value);
        }

        public IObservable<SpindownResultModel> CalibrationCompleted => _calibrationCompleted;

        public IObservable<SpindownResultModel> CalibrationFailure => _calibrationFailure;

        public DeviceState State
        {
            get => _state;
            protected set => this.RaiseAndSetIfChanged(ref _state, value);
        }

        public double? Speed
        {
            get => _speed;
            // Example: speeds 20, 32, 30 after a start leave _topSpeed at 32. A null value updates
            // Speed but touches neither the top speed nor the timeout.
            protected set
            {
                this.RaiseAndSetIfChanged(ref _speed, value);
                if (value.HasValue && value.Value > _topSpeed)
                {
                    _topSpeed = value.Value;
                }

                if (value != null)
                {
                    _timeout?.SetPedalingSpeed(value.Value);
                }
            }
        }

        public double ReadySpeed 
        {
            get => _readySpeed;
            protected set => this.RaiseAndSetIfChanged(ref _readySpeed, value);
        }

        public void StartCalibration()
        {
            _fileLogger.WriteLine($"Starting calibration for {_device?.Name}", nameof(SpindownCalibrationModel));
            IsRequestingCalibration = true;
            // Zeroed so the completion log reports only this run's peak.
            _topSpeed = 0;

            // Reset before Start so state left by an earlier run does not carry into this one.
            _timeout?.Reset();
            _timeout?.Start();

            _device.RequestSpindown().ObserveOn(RxApp.MainThreadScheduler).Subscribe(update =>
            {
                // The request flag only covers the wait for the device to begin; any status other
                // than InProgress ends it, even a failure.
                if (IsRequestingCalibration && update.Status != SpindownUpdateStatus.InProgress)
                {
                    IsRequestingCalibration = false;
                }

                // InProgress and other non-Completed statuses stop here, affecting only the
                // request flag above.
                if (update.Status != SpindownUpdateStatus.Completed)
                    return;

                _fileLogger.WriteLine(
                    $"Calibration completed for {_device?.Name} {_device?.FriendlyId} {_device?.GetType()} with result: {update.Result?.Status}, offset: {update.Result?.Offset}, temp: {update.Result?.Temperature}, time: {update.Result?.Time}, target speed: {ReadySpeed}, speed when calibration ended: {Speed}, top speed reached {_topSpeed}", nameof(SpindownCalibrationModel));
                // Cleanup purges this very subscription, but the running handler continues.
                // Cleaning up before publishing means a subscriber that calls StartCalibration
                // again starts from a purged state.
                Cleanup();

                // A null Result, or a status other than Failure or Success, publishes nothing; the
                // run just ends after Cleanup.
                if (update.Result?.Status == CalibrationStatus.Failure)
                {
                    _calibrationFailure.OnNext(CreateCalibrationResult(update));
                }
                else if (update.Result?.Status == CalibrationStatus.Success)
                {
                    // The result is saved before subscribers are notified, so a completion handler
                    // sees the stored calibration.
                    DeviceModelService.SaveCalibrationResult(_deviceModel);
                    _calibrationCompleted.OnNext(CreateCalibrationResult(update));
                }
            }, exception =>
            {
                // Treated like a timeout but without a message, so the published model keeps its
                // default ErrorMessage.
                _fileLogger.WriteLine($"Calibration had an unexpected exception: {exception}", nameof(SpindownCalibrationModel));
                SpindownUnexpectedFailure();
            }).RegisterWith(_lifetimeManager);
        }

        private void Cleanup()
        {
            // Purge drops the subscriptions of the current run; the timeout subscription made in
            // the constructor is held separately, so a retry after Cleanup keeps that timeout
            // feeding SpindownUnexpectedFailure.
            _lifetimeManager.Purge();
            IsRequestingCalibration = false;
            _timeout?.Reset();
            // Cancels only while the device still reports calibrating, so a run that finished on
            // its own is not cancelled.
            if (_device.IsCalibrating)
            {
                _device.CancelSpindown();
            }
        }

        /// <summary>
        /// Called by the timeout trigger with its message and by the request error handler with
        /// none.
        /// </summary>
        private void SpindownUnexpectedFailure(string message = null)
        {
            Cleanup();
            _fileLogger?.WriteLine($"Calibration for {_device?.Name} failed: {message}", nameof(SpindownCalibrationModel));
            var model = new SpindownResultModel();
            // A null message leaves the model's default prompt in place.
            if (message != null)
            {
                model.ErrorMessage = message;
            }

            _calibrationFailure.OnNext(model);
        }

        /// <summary>
        /// Hook for subclasses to build a result from the device's update; this base version
        /// ignores the update and returns a model carrying only the default message.
        /// </summary>
        protected virtual SpindownResultModel CreateCalibrationResult(ISpindownUpdate update)
        {
            return new SpindownResultModel();
        }

        /// <summary>
        /// Fields are nulled so later null-conditional calls on the timeout and run manager skip
        /// them.
        /// </summary>
        public void Dispose()
        {
            _timeout?.Dispose();
            _lifetimeManager?.Dispose();
            _timeoutLifetimeManager.Dispose();
            _timeout = null;
            _lifetimeManager = null;
        }
    }
}
