/*
 * Drives a spindown calibration screen: it mirrors the model's speed, target speed and request
 * flag into bindable properties, and turns speed against target into a two-stage instruction.
 * Whenever a non-null model is assigned it starts a calibration. When that model reports
 * completion or failure, the result goes to the calibration navigation on the main thread
 * scheduler, and the result's Accept or Retry signal either republishes it through
 * CalibrationResultAccepted or starts a new run. The _isReady latch is shared by the instruction
 * logic and StartCalibration, which clears it so each run begins at "Speed Up".
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Domain;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Shared.Services;
using ElneTia.Shared.Services.Services;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class SpindownViewModel : ViewModel<ISpindownCalibrationModel>
    {
        /// <summary>
        /// Latch: once speed reaches the target it stays true until StartCalibration resets it, so
        /// the falling speed while coasting does not switch the instruction back to "Speed Up".
        /// </summary>
        private bool _isReady;
        private CalibrationNavigation _navigation;
        private string _instructionHeading;
        private string _instructionDetail;
        private readonly ObservableAsPropertyHelper<string> _currentSpeedText;
        private readonly ObservableAsPropertyHelper<double?> _currentSpeed;
        private readonly ObservableAsPropertyHelper<double> _targetSpeed;
        private string _units;
        private readonly ObservableAsPropertyHelper<bool> _isRequestingCalibration;

        private readonly Subject<SpindownResultModel> _calibrationResultAccepted = new Subject<SpindownResultModel>();

        public SpindownViewModel(IAccessor accessor) : base(accessor)
        {
            this.WhenAnyValue(vm => vm.Model.Speed).ToProperty(this, vm => vm.CurrentSpeed, out _currentSpeed);
            // Recomputed when either speed or device state changes; a seized device shows the
            // placeholder whatever the speed.
            this.WhenAnyValue(vm => vm.Model.Speed, vm => vm.Model.State, FormatSpeedData).ToProperty(this, vm => vm.CurrentSpeedText, out _currentSpeedText);
            this.WhenAnyValue(vm => vm.Model.ReadySpeed).ToProperty(this, vm => vm.TargetSpeed, out _targetSpeed);
            this.WhenAnyValue(vm => vm.Model.IsRequestingCalibration).ToProperty(this, vm => vm.IsRequestingCalibration, out _isRequestingCalibration);

            this.WhenAnyValue(vm => vm.Model.Speed, vm => vm.Model.ReadySpeed)
                .Subscribe(vals => { CalculatePercentageChange(vals.Item1, vals.Item2); });

            this.WhenAnyValue(vm => vm.Model).Where(m => m != null).Subscribe(m =>
            {
                m.CalibrationCompleted
                    .Merge(m.CalibrationFailure)
                    .Subscribe(result => 
                    {
                        // FirstAsync means only the first Accept and the first Retry signal of
                        // each result are acted on; Retry goes through StartCalibration so the
                        // ready latch is reset too.
                        result.Accept.FirstAsync().Subscribe(_ => { _calibrationResultAccepted.OnNext(result); });
                        result.Retry.FirstAsync().Subscribe(x => StartCalibration());
                    });
            });

            this.WhenAnyValue(vm => vm.Model).Where(m => m != null).Subscribe(m =>
            {
                m.CalibrationCompleted
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(r =>
                    {
                        // The last argument is true here for a completed calibration and false in
                        // the failure handler below.
                        Navigation.CompleteAsync(this, r, true);
                    });
            });

            this.WhenAnyValue(vm => vm.Model).Where(m => m != null).Subscribe(m => 
            {
                m.CalibrationFailure
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(r => 
                    {
                        Navigation.CompleteAsync(this, r, false);
                    });
            });

            // Registered after the completion and failure subscriptions, so those are already
            // attached when a model is first seen and calibration starts.
            this.WhenAnyValue(vm => vm.Model).Where(m => m != null).Subscribe(m => 
            {
                StartCalibration();
            });

            Units = SpeedUnitText;
            MemberService.CurrentMemberChanged.Subscribe(_ => Units = SpeedUnitText); 
        }

        public CalibrationNavigation Navigation => _navigation ?? (_navigation = GetDependency<CalibrationNavigation>());

        public IObservable<SpindownResultModel> CalibrationResultAccepted => _calibrationResultAccepted;

        public string InstructionHeading { get { return _instructionHeading; } private set { this.RaiseAndSetIfChanged(ref _instructionHeading, value); } }
        public string InstructionDetail { get { return _instructionDetail; } private set { this.RaiseAndSetIfChanged(ref _instructionDetail, value); } }
        public string CurrentSpeedText => _currentSpeedText.Value;
        public double? CurrentSpeed => _currentSpeed.Value;
        public double TargetSpeed => _targetSpeed.Value;
        public string Units { get { return _units; } set { this.RaiseAndSetIfChanged(ref _units, value); } }
        public bool IsRequestingCalibration => _isRequestingCalibration.Value;
        /// <summary>
        /// Empty when there is no member or the metric preference is unknown; false gives "mph",
        /// true gives "kph".
        /// </summary>
        private string SpeedUnitText => Member?.IsMetric != null ? (Member.IsMetric == false ? "mph" : "kph") : string.Empty;

        /// <summary>
        /// Speeds arrive in km/h and are converted to mph only for non-metric members, then rounded
        /// to one decimal (metric 23.46 gives 23.5); null when the speed or the member's preference
        /// is missing.
        /// </summary>
        private double? ConvertSpeedUnits(double? speed)
        {
            if (!speed.HasValue) return null;

            var isMetric = Member?.IsMetric;
            if (!isMetric.HasValue) return null;

            return Math.Round(isMetric.Value ? speed.Value : Conversions.KmPerHourToMilesPerHour(speed.Value), 1);
        }

        /// <summary>
        /// The placeholder covers both a seized device and a speed that cannot be converted.
        /// </summary>
        private string FormatSpeedData(double? speed, DeviceState state)
        {
            return state == DeviceState.Seized
                ? MetricPlaceholders.Default
                : ConvertSpeedUnits(speed)?.ToString("N1") ?? MetricPlaceholders.Default;
        }

        private void CalculatePercentageChange(double? speed, double targetSpeed)
        {
            // A null speed gives a null ratio, and null >= 1 is false, so the latch is left as it
            // was. Example: speed 30 against target 32 gives 0.9375, "Speed Up"; at 32 the ratio
            // is 1 and the latch sets.
            var percent = speed / targetSpeed;

            _isReady = _isReady || percent >= 1;

            InstructionHeading = _isReady ? "Stop Pedalling" : "Speed Up";
            // The target is shown in the member's units; if conversion yields null the number part
            // of the text is empty.
            InstructionDetail = _isReady ? $"Coast and let your speed drop to 0" : $"Spin up until you reach {ConvertSpeedUnits(targetSpeed):N1}{SpeedUnitText}";
        }

        private void StartCalibration()
        {
            _isReady = false; // not ready when starting a new calibration!

            Model.StartCalibration();
        }

        public override void Dispose()
        {
            base.Dispose();

            // Setting Model to null is filtered out by the non-null guards above, so it starts no
            // calibration.
            Model?.Dispose();
            Model = null;
        }
    }
}
