/*
 * Exposes a plan projection as flat read-only properties for a summary display. Setting Model
 * raises a change notification, and each constructor pipeline watches one property path under
 * Model and feeds an ObservableAsPropertyHelper whose Value backs the matching getter. While Model
 * or Model.Plan is null the watched chain is incomplete, so no values flow and the getters return
 * their type defaults, such as 0 for Id and null for Name.
 */
using System;
using ReactiveUI;
using ElneTia.Client.Queries;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class PlanSummaryViewModel : ReactiveObject
    {
        private readonly ObservableAsPropertyHelper<int> _id;
        private readonly ObservableAsPropertyHelper<string> _name;
        private readonly ObservableAsPropertyHelper<string> _shortName;
        private readonly ObservableAsPropertyHelper<double> _workoutsPerWeek;
        private readonly ObservableAsPropertyHelper<TimeSpan> _timePerWeek;
        private readonly ObservableAsPropertyHelper<double> _tssPerWeek;
        private PlanProjection _model;

        public PlanProjection Model
        {
            get => _model;
            set => this.RaiseAndSetIfChanged(ref _model, value);
        }

        public PlanSummaryViewModel()
        {
            // Each pipeline pushes a new value whenever Model is replaced, so the getters follow
            // the current projection.
            this.WhenAnyValue(vm => vm.Model.Plan.Id)
                .ToProperty(this, vm => vm.Id, out _id);

            this.WhenAnyValue(vm => vm.Model.Plan.Name)
                .ToProperty(this, vm => vm.Name, out _name);

            this.WhenAnyValue(vm => vm.Model.Plan.ShortName)
                .ToProperty(this, vm => vm.ShortName, out _shortName);

            this.WhenAnyValue(vm => vm.Model.AverageWorkoutsPerWeek)
                .ToProperty(this, vm => vm.WorkoutsPerWeek, out _workoutsPerWeek);

            this.WhenAnyValue(vm => vm.Model.AverageTimePerWeek)
                .ToProperty(this, vm => vm.TimePerWeek, out _timePerWeek);

            this.WhenAnyValue(vm => vm.Model.TssPerWeek)
                .ToProperty(this, vm => vm.TssPerWeek, out _tssPerWeek);
        }

        public int Id => _id.Value;

        public string Name => _name.Value;

        public string ShortName => _shortName.Value;

        public double WorkoutsPerWeek => _workoutsPerWeek.Value;

        public TimeSpan TimePerWeek => _timePerWeek.Value;

        public double TssPerWeek => _tssPerWeek.Value;
    }
}
