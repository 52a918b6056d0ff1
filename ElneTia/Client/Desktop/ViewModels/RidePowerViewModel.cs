/*
 * Drives a power bar for a workout player. The current interval's average power, whether that
 * average is real, the smoothed current power and the target power are mirrored from the player's
 * update streams. Each value is then turned into a percentage of Max, and the bar colour is chosen
 * from current against target. Changing Max rescales all three percentages.
 */
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using ElneTia.Extensions;
using ElneTia.Client.Desktop.Extensions;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Utilities;
using ElneTia.Devices;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class RidePowerViewModel : ViewModel<IWorkoutPlayer>
    {
        #region Constructor / Destructor

        public RidePowerViewModel(IAccessor accessor)
            : base(accessor)
        {
            this.Bind(vm => vm.Model.CurrentIntervalDataUpdated,
                x => x.AveragePower,
                vm => vm.Average,
                out _average);

            // The average is hidden when the current interval data is flagged as fake.
            this.Bind(vm => vm.Model.CurrentIntervalDataUpdated,
                x => !x.IsFake,
                vm => vm.ShowAverage,
                out _showAverage);

            this.Bind(vm => vm.Model.CurrentSmoothedPowerUpdated,
                vm => vm.Current,
                out _current);

            this.Bind(vm => vm.Model.TargetPowerUpdated,
                vm => vm.Target,
                out _target);

            // Average as a percentage of Max, for example 290 of 1450 gives 20. A Max of zero or
            // less yields 0 instead of dividing by it.
            this.WhenAnyValue(vm => vm.Average,
                    vm => vm.Max,
                    (average,
                        max) => max > 0 ? (double) average / max * 100 : 0)
                .ToProperty(this, x => x.AveragePercentage, out _averagePercentage)
                .RegisterWith(this);

            // A missing current reading counts as 0, so the bar drops to empty rather than failing
            // on null.
            this.WhenAnyValue(vm => vm.Current,
                    vm => vm.Max,
                    (current,
                        max) => max > 0 ? (double) (current ?? 0) / max * 100 : 0)
                .ToProperty(this, x => x.CurrentPercentage, out _currentPercentage)
                .RegisterWith(this);

            // Colour depends on how current power compares with target; a null current is passed
            // as 0.
            this.WhenAnyValue(vm => vm.Current,
                    vm => vm.Target,
                    (current,
                        target) => ColorHelpers.PowerBar(current ?? 0, target))
                .ToProperty(this, x => x.Color, out _color)
                .RegisterWith(this);
            
            this.WhenAnyValue(vm => vm.Target,
                    vm => vm.Max,
                    (target,
                        max) => max > 0 ? (double) target / max * 100 : 0)
                .ToProperty(this, x => x.TargetPercentage, out _targetPercentage)
                .RegisterWith(this);
        }

        #endregion Constructor / Destructor

        #region Events

        #endregion Events

        #region Properties

        public int Average => _average.Value;

        public double AveragePercentage => _averagePercentage.Value;

        public Color Color => _color.Value;

        public int? Current => _current.Value;

        public double CurrentPercentage => _currentPercentage.Value;

        /// <summary>
        /// Setting Max raises a change that recomputes AveragePercentage, CurrentPercentage and
        /// TargetPercentage.
        /// </summary>
        public int Max
        {
            get => _max;
            set => this.RaiseAndSetIfChanged(ref _max, value);
        }

        public bool ShowAverage => _showAverage.Value;

        public int Target => _target.Value;

        public double TargetPercentage => _targetPercentage.Value;

        #endregion Properties

        #region Fields

        /// <summary>
        /// Default full scale of the bar in the same units as the power values.
        /// </summary>
        private int _max = 1450;
        private readonly ObservableAsPropertyHelper<int> _average;
        private readonly ObservableAsPropertyHelper<double> _averagePercentage;
        private readonly ObservableAsPropertyHelper<Color> _color;
        private readonly ObservableAsPropertyHelper<int?> _current;
        private readonly ObservableAsPropertyHelper<double> _currentPercentage;
        private readonly ObservableAsPropertyHelper<bool> _showAverage;
        private readonly ObservableAsPropertyHelper<int> _target;
        private readonly ObservableAsPropertyHelper<double> _targetPercentage;

        #endregion Fields

        #region Methods / Functions

        #endregion Methods / Functions

    }
}
