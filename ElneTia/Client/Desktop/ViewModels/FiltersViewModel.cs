/*
 * Binds the filter panel to the filter model of the shared workout cache. Durations, intensities,
 * zones, the instructions flag, the filtering state and the search term are mirrored as notifying
 * properties, and Term and HasInstructions write back to the model. Ten sort commands each put one
 * comparison from Model.SortingFuncs into Model.Sort. A command is disabled while its comparison
 * is already the active one. SelectedViewModel is set from outside and drives the shown count,
 * whether sorting is hidden and whether the ramp test is pinned. Each change of selection also
 * resets the cache's filtered data.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.WellKnown;
using ElneTia.Extensions;
using ICommand = System.Windows.Input.ICommand;
using ElneTia.Interfaces;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class FiltersViewModel : ViewModel<WorkoutFilterModel>
    {
        private readonly ObservableAsPropertyHelper<bool> _isFiltering;
        private readonly ObservableAsPropertyHelper<string> _term;
        private readonly ObservableAsPropertyHelper<int> _count;
        private readonly ObservableAsPropertyHelper<string> _countFormatted;
        private readonly ObservableAsPropertyHelper<IReactiveList<string>> _durations;
        private readonly ObservableAsPropertyHelper<bool> _hideSort;
        private readonly ObservableAsPropertyHelper<IReactiveList<string>> _intensities;
        private readonly ObservableAsPropertyHelper<IReactiveList<string>> _zones;
        private readonly ObservableAsPropertyHelper<bool> _hasInstructions;
        private IWorkoutsViewModel _selectedViewModel;

        /// <summary>
        /// These option arrays list the choices in display order. The selected ones are read back
        /// through Durations, Intensities and Zones.
        /// </summary>
        public string[] AvailableDurations { get; } =
        {
            DurationDescriptions.LessThanOneHour,
            DurationDescriptions.SixtyToNinetyMinutes,
            DurationDescriptions.NinetyMinutesToTwoHours,
            DurationDescriptions.TwoToThreeHours,
            DurationDescriptions.ThreeHoursOrMore
        };
        public string[] AvailableIntensities { get; } =
        {
            IntensityDescriptions.Recovery,
            IntensityDescriptions.Moderate,
            IntensityDescriptions.Hard,
            IntensityDescriptions.Intense,
            IntensityDescriptions.Insane
        };
        public string[] AvailableZones { get; } =
        {
            ZoneDescriptions.Endurance,
            ZoneDescriptions.Tempo,
            ZoneDescriptions.SweetSpot,
            ZoneDescriptions.Threshold,
            ZoneDescriptions.Vo2Max,
            ZoneDescriptions.Anaerobic,
            ZoneDescriptions.Sprint
        };

        public FiltersViewModel(IAccessor accessor, IFilteredModelCache<WorkoutModel, WorkoutFilterModel> modelCache) : base(accessor)
        {
            if (modelCache == null)
            {
                throw new ArgumentNullException(nameof(modelCache));
            }

            // Model must be assigned before the commands and bindings below are built, because
            // they read Model.SortingFuncs and observe Model's properties.
            Model = modelCache.FilterModel;
            Reset = ReactiveCommand.CreateFromTask(_ => DoReset());
            SortUpdatedAscending = CreateCommand(Model.SortingFuncs.UpdatedAscending);
            SortUpdatedDescending = CreateCommand(Model.SortingFuncs.UpdatedDescending);
            SortDurationAscending = CreateCommand(Model.SortingFuncs.DurationAscending);
            SortDurationDescending = CreateCommand(Model.SortingFuncs.DurationDescending);
            SortIntensityFactorAscending = CreateCommand(Model.SortingFuncs.IntensityFactorAscending);
            SortIntensityFactorDescending = CreateCommand(Model.SortingFuncs.IntensityFactorDescending);
            SortNameAscending = CreateCommand(Model.SortingFuncs.NameAscending);
            SortNameDescending = CreateCommand(Model.SortingFuncs.NameDescending);
            SortTssAscending = CreateCommand(Model.SortingFuncs.TssAscending);
            SortTssDescending = CreateCommand(Model.SortingFuncs.TssDescending);
            this
                .WhenAnyValue(vm => vm.Model.Durations)
                .ToProperty(this, vm => vm.Durations, out _durations)
                .RegisterWith(this);
            this
                .WhenAnyValue(vm => vm.Model.Intensities)
                .ToProperty(this, vm => vm.Intensities, out _intensities)
                .RegisterWith(this);
            this
                .WhenAnyValue(vm => vm.Model.Zones)
                .ToProperty(this, vm => vm.Zones, out _zones)
                .RegisterWith(this);
            this
                .WhenAny(vm => vm.Model.HasInstructions, x => x.Value)
                .ToProperty(this, vm => vm.HasInstructions, out _hasInstructions)
                .RegisterWith(this);
            this
                .WhenAny(vm => vm.Model.IsFiltering, x => x.Value)
                .ToProperty(this, vm => vm.IsFiltering, out _isFiltering)
                .RegisterWith(this);
            this
                .WhenAny(vm => vm.Model.Term, x => x.Value)
                .ToProperty(this, vm => vm.Term, out _term)
                .RegisterWith(this);
            // Count tracks the WorkoutCount of whichever tab is selected. It keeps its default of
            // 0 until a tab is set.
            this
                .WhenAnyValue(vm => vm.SelectedViewModel.WorkoutCount)
                .ToProperty(this, vm => vm.Count, out _count)
                .RegisterWith(this);
            // CountFormatted is Count as plain text, for example 12 becomes "12".
            this.WhenAny(vm => vm.Count, count => count.Value.ToString())
                .ToProperty(this, vm => vm.CountFormatted, out _countFormatted)
                .RegisterWith(this);
            // Null selections are filtered out, so clearing the selection keeps the last HideSort
            // value. Sorting is hidden only for the tab titled "My Plan".
            this
                .WhenAnyValue(vm => vm.SelectedViewModel)
                .Where(vm => vm != null)
                .Select(vm => vm.Title == "My Plan")
                .ToProperty(this, vm => vm.HideSort, out _hideSort)
                .RegisterWith(this);

            this
                .WhenAnyValue(vm => vm.SelectedViewModel)
                .Subscribe(vm =>
                {
                    // The ramp test is pinned only when the all-workouts tab is selected. The
                    // filtered data is then reset so the new flag takes effect. FilteredData is
                    // checked for null because it may not exist yet.
                    Model.TryPinRampTest = vm is AllWorkoutsViewModel;
                    modelCache.FilteredData?.Reset();
                })
                .RegisterWith(this);
        }

        /// <summary>
        /// Builds a command that makes func the active sort. canExecute compares the model's
        /// current Sort with func using delegate equality (same method and target). For example,
        /// after SortNameAscending runs, Model.Sort equals NameAscending, so that command turns
        /// disabled and the other nine stay enabled.
        /// </summary>
        private ReactiveCommand<Unit, bool> CreateCommand(Func<WorkoutModel, WorkoutModel, int> func)
        {
            var canExecuteObservable =
                this.WhenAny(vm => vm.Model.Sort, sort => (Delegate)sort.Value != func);
            return ReactiveCommand.CreateFromTask<bool>(_ =>
            {
                Model.Sort = func;
                return Task.FromResult(true);
            }, canExecuteObservable);
        }

        #region Sorting

        public ICommand SortUpdatedAscending { get; }
        public ICommand SortUpdatedDescending { get; }
        public ICommand SortDurationAscending { get; }
        public ICommand SortDurationDescending { get; }
        public ICommand SortIntensityFactorAscending { get; }
        public ICommand SortIntensityFactorDescending { get; }
        public ICommand SortNameAscending { get; }
        public ICommand SortNameDescending { get; }
        public ICommand SortTssAscending { get; }
        public ICommand SortTssDescending { get; }

        #endregion

        public bool IsFiltering => _isFiltering.Value;

        /// <summary>
        /// The setter writes only to Model. The getter shows the new value after Model raises its
        /// change and the helper updates.
        /// </summary>
        public string Term
        {
            get => _term.Value;
            set => Model.Term = value;
        }

        public int Count => _count.Value;

        public string CountFormatted => _countFormatted.Value;

        public IReactiveList<string> Durations => _durations.Value;

        public bool HideSort => _hideSort.Value;

        public IReactiveList<string> Intensities => _intensities.Value;

        public IReactiveList<string> Zones => _zones.Value;

        /// <summary>
        /// Like Term, this reads through the mirrored helper and writes straight to the model.
        /// </summary>
        public bool HasInstructions
        {
            get => _hasInstructions.Value;
            set => Model.HasInstructions = value;
        }

        public ReactiveCommand<Unit, Unit> Reset { get; }

        /// <summary>
        /// Setting this re-points Count and HideSort and triggers the pin-and-reset step in the
        /// constructor.
        /// </summary>
        public IWorkoutsViewModel SelectedViewModel
        {
            get => _selectedViewModel;

            set => this.RaiseAndSetIfChanged(ref _selectedViewModel, value);
        }

        /// <summary>
        /// Clears every filter on the shared model. The returned true is discarded because Reset is
        /// declared to produce Unit.
        /// </summary>
        private Task DoReset()
        {
            Model?.Clear();
            return Task.FromResult(true);
        }
    }
}
