/*
 * Turns a stream of interval data into display-ready metrics for a workout summary view. A
 * subclass supplies the observable to watch and a filter. Accepted values are moved to the main
 * thread and assigned to Data, whose setter shifts the replaced interval into PreviousData. Raw
 * metric properties are derived from Data and PreviousData, and each formatted string property is
 * derived in turn from one raw property, so a change to Data ripples through both layers. Missing
 * values show as MetricPlaceholders.Default rather than as empty text.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Linq;
using ReactiveUI;
using ElneTia.Client.Extensions;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    /// <summary>
    /// Abstract so that each concrete summary chooses its source stream and filter through the
    /// protected constructor.
    /// </summary>
    public abstract class BaseIntervalSummaryViewModel : ViewModel<IWorkoutPlayer>
    {
        /// <summary>
        /// Each helper holds the latest value of one derived property, and the matching getter
        /// below reads its Value.
        /// </summary>
        readonly ObservableAsPropertyHelper<int?> _cadence;
        readonly ObservableAsPropertyHelper<string> _cadenceFormatted;
        /// <summary>
        /// Interval currently summarized; null until the first accepted update arrives.
        /// </summary>
        IIntervalData _data;
        readonly ObservableAsPropertyHelper<int?> _heartRate;
        readonly ObservableAsPropertyHelper<string> _heartRateFormatted;
        readonly ObservableAsPropertyHelper<string> _name;
        readonly ObservableAsPropertyHelper<int?> _normalizedPower;
        readonly ObservableAsPropertyHelper<string> _normalizedPowerFormatted;
        readonly ObservableAsPropertyHelper<int?> _power;
        readonly ObservableAsPropertyHelper<string> _powerFormatted;
        /// <summary>
        /// Interval that Data held before its last change, read only to derive PreviousTargetPower.
        /// </summary>
        IIntervalData _previousData;
        readonly ObservableAsPropertyHelper<int?> _previousTargetPower;
        readonly ObservableAsPropertyHelper<string> _previousTargetPowerFormatted;
        readonly ObservableAsPropertyHelper<int?> _targetDifference;
        readonly ObservableAsPropertyHelper<string> _targetDifferenceFormatted;
        readonly ObservableAsPropertyHelper<int?> _targetPower;
        readonly ObservableAsPropertyHelper<string> _targetPowerFormatted;
        readonly ObservableAsPropertyHelper<TimeSpan> _time;
        readonly ObservableAsPropertyHelper<string> _timeFormatted;

        /// <summary>
        /// dataExpression picks which observable on this instance delivers intervals, and filter
        /// drops updates before they reach Data.
        /// </summary>
        protected BaseIntervalSummaryViewModel(
            IAccessor accessor,
            Expression<Func<BaseIntervalSummaryViewModel, IObservable<IIntervalData>>> dataExpression,
            Func<IIntervalData, bool> filter) : base(accessor)
        {
            if (dataExpression == null)
            {
                throw new ArgumentNullException(nameof(dataExpression));
            }

            DataExpression = DataExpression;

            // ObserveOn moves each assignment to the main thread, so Data and every property
            // derived from it change only there.
            this.WhenAnyObservable(dataExpression)
                .Where(filter)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(d => Data = d);

            // Raw metrics are read straight from Data; each yields null while Data is null, which
            // the formatted properties later show as the placeholder.
            this.WhenAny(
                    vm => vm.Data,
                    d => d.Value?.AverageCadence)
                .ToProperty(this, vm => vm.Cadence, out _cadence)
                .RegisterWith(this);

            this.WhenAny(
                    vm => vm.Data,
                    d => d.Value?.AverageHeartRate)
                .ToProperty(this, vm => vm.HeartRate, out _heartRate)
                .RegisterWith(this);

            this.WhenAny(
                    vm => vm.Data,
                    d => d.Value?.AveragePower)
                .ToProperty(this, vm => vm.Power, out _power)
                .RegisterWith(this);

            this.WhenAny(
                    vm => vm.Data,
                    d => d.Value?.AverageTargetPower)
                .ToProperty(this, vm => vm.TargetPower, out _targetPower)
                .RegisterWith(this);

            this.WhenAny(
                    vm => vm.Data,
                    d => d.Value?.Name)
                .ToProperty(this, vm => vm.Name, out _name)
                .RegisterWith(this);

            this.WhenAny(
                    vm => vm.Data,
                    d => d.Value?.NormalizedPower)
                .ToProperty(this, vm => vm.NormalizedPower, out _normalizedPower)
                .RegisterWith(this);

            // Duration is End minus Start in seconds; for example, Start 120 and End 420 give five
            // minutes. With no data it stays TimeSpan.Zero, so Time never needs a placeholder.
            this.WhenAny(
                    vm => vm.Data,
                    d => d.Value != null
                        ? TimeSpan.FromSeconds(d.Value.End - d.Value.Start)
                        : TimeSpan.Zero)
                .ToProperty(this, vm => vm.Time, out _time)
                .RegisterWith(this);

            // Tracks the previous interval's target so the view can still show it after Data has
            // moved on.
            this.WhenAny(
                    vm => vm.PreviousData,
                    d => d.Value?.AverageTargetPower)
                .ToProperty(this, vm => vm.PreviousTargetPower, out _previousTargetPower)
                .RegisterWith(this);

            // Formatted properties are built after the raw ones because WhenAny reads the source
            // getter at once, and that getter dereferences a helper field that only the earlier
            // ToProperty call assigns.
            this.WhenAny(
                    vm => vm.Cadence,
                    c => c.Value == null ? MetricPlaceholders.Default : c.Value.ToString())
                .ToProperty(this, vm => vm.CadenceFormatted, out _cadenceFormatted)
                .RegisterWith(this);

            this.WhenAny(
                    vm => vm.HeartRate,
                    h => h.Value == null ? MetricPlaceholders.Default : h.Value.ToString())
                .ToProperty(this, vm => vm.HeartRateFormatted, out _heartRateFormatted)
                .RegisterWith(this);

            this.WhenAny(
                    vm => vm.NormalizedPower,
                    p => p.Value == null ? MetricPlaceholders.Default : p.Value.ToString())
                .ToProperty(this, vm => vm.NormalizedPowerFormatted, out _normalizedPowerFormatted)
                .RegisterWith(this);

            // Null unless both Power and TargetPower are known; Power 210 against TargetPower 200
            // gives 10, and Power 185 gives -15.
            this.WhenAny(
                    vm => vm.Power,
                    vm => vm.TargetPower,
                    (average, target) => average.Value != null && target.Value != null
                        ? average.Value - target.Value
                        : default(int?))
                .ToProperty(this, vm => vm.TargetDifference, out _targetDifference)
                .RegisterWith(this);

            // Uses FormatTargetDifference so that a positive gap gets an explicit plus sign.
            this.WhenAny(
                    vm => vm.TargetDifference,
                    d => d.Value == null ? MetricPlaceholders.Default : FormatTargetDifference(d.Value.Value))
                .ToProperty(this, vm => vm.TargetDifferenceFormatted, out _targetDifferenceFormatted)
                .RegisterWith(this);

            this.WhenAny(
                    vm => vm.Power,
                    p => p.Value == null ? MetricPlaceholders.Default : p.Value.ToString())
                .ToProperty(this, vm => vm.PowerFormatted, out _powerFormatted)
                .RegisterWith(this);

            this.WhenAny(
                    vm => vm.PreviousTargetPower,
                    p => p.Value == null ? MetricPlaceholders.Default : p.Value.ToString())
                .ToProperty(this, vm => vm.PreviousTargetPowerFormatted, out _previousTargetPowerFormatted)
                .RegisterWith(this);

            this.WhenAny(
                    vm => vm.TargetPower,
                    p => p.Value == null ? MetricPlaceholders.Default : p.Value.ToString())
                .ToProperty(this, vm => vm.TargetPowerFormatted, out _targetPowerFormatted)
                .RegisterWith(this);

            // No null check is needed because Time always holds a TimeSpan.
            this.WhenAny(
                    vm => vm.Time,
                    t => t.Value.ShortFormat())
                .ToProperty(this, vm => vm.TimeFormatted, out _timeFormatted)
                .RegisterWith(this);
        }

        public int? Cadence => _cadence.Value;

        public string CadenceFormatted => _cadenceFormatted.Value;

        /// <summary>
        /// Setting Data also shifts the replaced interval into PreviousData.
        /// </summary>
        public IIntervalData Data
        {
            get => _data;
            set
            {
                var current = _data;
                // RaiseAndSetIfChanged returns the value now stored, so this is true only when a
                // different interval replaced current. current is captured first because the call
                // overwrites _data. Re-assigning the same interval leaves PreviousData alone.
                if (current != this.RaiseAndSetIfChanged(ref _data, value))
                {
                    PreviousData = current;
                }
            }
        }

        protected Expression<Func<BaseIntervalSummaryViewModel, IIntervalData>> DataExpression { get; }

        public int? HeartRate => _heartRate.Value;

        public string HeartRateFormatted => _heartRateFormatted.Value;

        public string Name => _name.Value;

        public int? NormalizedPower => _normalizedPower.Value;

        public string NormalizedPowerFormatted => _normalizedPowerFormatted.Value;

        public int? Power => _power.Value;

        public string PowerFormatted => _powerFormatted.Value;

        /// <summary>
        /// Read-only from outside; it changes only through the Data setter.
        /// </summary>
        public IIntervalData PreviousData
        {
            get => _previousData;
            private set => this.RaiseAndSetIfChanged(ref _previousData, value);
        }

        public int? PreviousTargetPower => _previousTargetPower.Value;

        public string PreviousTargetPowerFormatted => _previousTargetPowerFormatted.Value;

        public int? TargetDifference => _targetDifference.Value;

        public string TargetDifferenceFormatted => _targetDifferenceFormatted.Value;

        public int? TargetPower => _targetPower.Value;

        public string TargetPowerFormatted => _targetPowerFormatted.Value;

        public TimeSpan Time => _time.Value;

        public string TimeFormatted => _timeFormatted.Value;

        /// <summary>
        /// Adds a leading plus to positive values only: 10 becomes "+10", -15 keeps its own minus
        /// sign and 0 stays "0".
        /// </summary>
        static string FormatTargetDifference(int value)
        {
            var formatted = value.ToString();
            if (value > 0)
            {
                formatted = $"+{formatted}";
            }

            return formatted;
        }
    }
}
