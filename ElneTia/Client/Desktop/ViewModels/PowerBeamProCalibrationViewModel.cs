/*
 * Drives the spindown calibration screen from the model's live speed and device state. Speed
 * changes format the displayed value and pick an instruction line. Once speed first passes the
 * warmup minimum, they also start calibration a single time and set a countdown from the warmup
 * time. The model's elapsed-time stream then updates the countdown. Completion and failure results
 * are re-published to the view, and each result's Accept or Retry is relayed. Units follow the
 * current member's metric setting and are refreshed when the member changes.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Shared.Services;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class PowerBeamProCalibrationViewModel : ViewModel<PowerBeamProCalibrationModel>
    {
        /// <summary>
        /// Results are pushed into these subjects from the model subscriptions below. They are
        /// exposed only as IObservable, so outside code cannot push into them.
        /// </summary>
        private readonly Subject<SpindownResultModel> _calibrationFailureSubject = new Subject<SpindownResultModel>();
        private readonly Subject<SpindownResultModel> _calibrationSuccessSubject = new Subject<SpindownResultModel>();
        private readonly Subject<SpindownResultModel> _calibrationResultAccepted = new Subject<SpindownResultModel>();
        private readonly IMemberService _memberService;

        private string _instructionDetail;
        private readonly ObservableAsPropertyHelper<string> _currentSpeedText;

        private readonly ObservableAsPropertyHelper<double?> _currentSpeed;
        private string _units;
        private int _timer;
        /// <summary>
        /// Guards StartCalibration so that repeated speed updates above the minimum do not restart
        /// a calibration in progress.
        /// </summary>
        private bool _hasStarted;

        public PowerBeamProCalibrationViewModel(IAccessor accessor, IMemberService memberService)
            : base(accessor)
        {
            _memberService = memberService;
            Units = SpeedUnitText;

            this.WhenAnyValue(vm => vm.Model.Speed)
                .ToProperty(this, vm => vm.CurrentSpeed, out _currentSpeed);

            // Recomputes the text when either speed or device state changes, so muting the device
            // switches to the placeholder even without a speed change.
            this.WhenAny(vm => vm.Model.Speed, vm => vm.Model.State, FormatSpeedData)
                .ToProperty(this, vm => vm.CurrentSpeedText, out _currentSpeedText);

            _memberService.CurrentMemberChanged.Subscribe(_ =>
            {
                Units = SpeedUnitText;
            });

            // This merged subscription relays Accept and Retry; the two below report each outcome
            // through CalibrationSuccess or CalibrationFailure.
            this.WhenAnyValue(vm => vm.Model)
                .Where(model => model != null)
                .Subscribe(model =>
                {
                    model.CalibrationCompleted
                        .Merge(model.CalibrationFailure)
                        .Subscribe(result =>
                        {
                            // FirstAsync limits each result to a single relayed acceptance. Retry
                            // clears HasStarted, so the next qualifying speed starts calibration
                            // again.
                            result.Accept.FirstAsync().Subscribe(_ =>
                            {
                                _calibrationResultAccepted.OnNext(result);
                            });

                            result.Retry.FirstAsync().Subscribe(_ =>
                            {
                                HasStarted = false;
                            });
                        });
                });

            this.WhenAnyValue(vm => vm.Model)
                .Where(model => model != null)
                .Subscribe(model =>
                {
                    model.CalibrationCompleted.Subscribe(_calibrationSuccessSubject.OnNext);
                });

            this.WhenAnyValue(vm => vm.Model)
                .Where(model => model != null)
                .Subscribe(model =>
                {
                    model.CalibrationFailure.Subscribe(_calibrationFailureSubject.OnNext);
                });

            // WhenAnyValue also emits the current value on subscription, so a rider already above
            // the minimum starts calibration at once.
            this.WhenAnyValue(vm => vm.CurrentSpeed)
                .Where(speed => CanStartCalibration(speed))
                .Subscribe(_ =>
                {
                    StartCalibration();
                });

            // Update user instructions
            this.WhenAnyValue(vm => vm.CurrentSpeed)
                .Subscribe(_ =>
                {
                    UpdateInstructionDetail();
                });

            this.WhenAnyValue(vm => vm.HasStarted)
                .Subscribe(_ =>
                {
                    UpdateInstructionDetail();
                });

            // A newly assigned model always begins un-started, so calibration is triggered again
            // on its own speed stream.
            this.WhenAnyValue(vm => vm.Model)
                .Where(model => model != null)
                .Subscribe(_ =>
                {
                    HasStarted = false;
                });

            // For the countdown timer
            this.WhenAnyObservable(vm => vm.Model.CalibrationTimeElapsed)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(time =>
                {
                    // Counts down from the warmup time. With WarmupTimeSeconds 30 and an elapsed
                    // time of 12.7, the cast truncates to 12 and Timer becomes 18.
                    Timer = Model.WarmupTimeSeconds - (int) time;
                });
        }

        public IObservable<SpindownResultModel> CalibrationFailure => _calibrationFailureSubject;

        public IObservable<SpindownResultModel> CalibrationSuccess => _calibrationSuccessSubject;

        public IObservable<SpindownResultModel> CalibrationResultAccepted => _calibrationResultAccepted;

        #region User Instructions

        private void StartCalibration()
        {
            if (_hasStarted)
            {
                return;
            }
            HasStarted = true;
            Model.StartCalibration();

            // Sets the countdown after StartCalibration so the display begins at the full warmup
            // time.
            Timer = Model.WarmupTimeSeconds;
        }

        private void UpdateInstructionDetail()
        {
            if (Model == null)
            {
                return;
            }

            // Branches are checked in order. Before starting, only "pedal" or "speed up" applies.
            // Once started, a zero timer means stop, and otherwise speed is checked against the
            // warmup window.
            if (!HasStarted && CurrentSpeed == 0)
            {
                InstructionDetail = "Pedal to Begin...";
            }
            else if (!HasStarted && CurrentSpeed > 0)
            {
                InstructionDetail = "Speed up...";
            }
            else if (HasStarted && Timer == 0)
            {
                InstructionDetail = "Stop Pedalling";
            }
            else if (CurrentSpeed < Model.WarmupMinSpeed)
            {
                InstructionDetail = "Speed Up...";
            }
            else if (CurrentSpeed > Model.WarmupMaxSpeed)
            {
                InstructionDetail = "Too Fast! Slow Down...";
            }
            else
            {
                InstructionDetail = "Maintain Speed...";
            }
        }

        public string InstructionDetail
        {
            get => _instructionDetail;
            private set => this.RaiseAndSetIfChanged(ref _instructionDetail, value);
        }

        public string CurrentSpeedText => _currentSpeedText.Value;

        public double? CurrentSpeed => _currentSpeed.Value;

        public string Units
        {
            get => _units;
            set => this.RaiseAndSetIfChanged(ref _units, value);
        }

        public int Timer
        {
            get => _timer;
            set => this.RaiseAndSetIfChanged(ref _timer, value);
        }

        public bool HasStarted
        {
            get => _hasStarted;
            set => this.RaiseAndSetIfChanged(ref _hasStarted, value);
        }

        #endregion

        #region Speed Formatting

        private string FormatSpeedData(IObservedChange<PowerBeamProCalibrationViewModel, double?> speed,
            IObservedChange<PowerBeamProCalibrationViewModel, DeviceState> state)
        {
            // A missing speed or a muted device shows the shared placeholder instead of a number.
            if (speed.Value == null || state.Value == DeviceState.Muted)
            {
                return MetricPlaceholders.Default;
            }

            return ConvertSpeedUnits(speed.Value.Value).ToString();
        }

        /// <summary>
        /// Empty when no member is signed in, which matches ConvertSpeedUnits returning null in
        /// that case.
        /// </summary>
        private string SpeedUnitText => _memberService.CurrentMember == null ? string.Empty : _memberService.CurrentMember.IsMetric ? "kph" : "mph";

        private double? ConvertSpeedUnits(double speed)
        {
            if (_memberService.CurrentMember == null)
            {
                return null;
            }

            // Speed arrives in km/h and is converted only for imperial members, then rounded to
            // one decimal. For example, 32.46 shown as metric becomes 32.5.
            return Math.Round(_memberService.CurrentMember.IsMetric
                ? speed
                : ElneTia.Shared.Services.Services.Conversions.KmPerHourToMilesPerHour(speed), 1);
        }

        #endregion

        // Only start once, when the rider exceeds the minimum warmup speed
        private bool CanStartCalibration(double? speed)
        {
            // A null speed fails the lifted greater-than comparison as well as the null test, so
            // it never starts calibration.
            return Model != null
                   && !HasStarted
                   && speed > Model.WarmupMinSpeed
                   && speed != null;
        }
    }
}
