/*
 * Exposes four read-only fields of a team model for display as a list item, each mirroring one
 * model property through an ObservableAsPropertyHelper. The constructor sets up one WhenAnyValue
 * stream per field. When Model is replaced, or the model reports a change to that field, the
 * matching property updates and raises its own change notification.
 */
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Extensions;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class TeamGroupItemViewModel : ItemViewModel<TeamModel>
    {
        private readonly ObservableAsPropertyHelper<string> _description;
        private readonly ObservableAsPropertyHelper<string> _name;
        private readonly ObservableAsPropertyHelper<bool> _isPrivate;
        private readonly ObservableAsPropertyHelper<int> _workoutCount;

        /// <summary>
        /// No ObserveOn is applied here, so updates are delivered on whichever thread the model
        /// changes on.
        /// </summary>
        public TeamGroupItemViewModel()
        {
            this.WhenAnyValue(vm => vm.Model.Name)
                .ToProperty(this, vm => vm.Name, out _name)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.WorkoutCount)
                .ToProperty(this, vm => vm.WorkoutCount, out _workoutCount)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.Description)
                .ToProperty(this, vm => vm.Description, out _description)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.IsPrivate)
                .ToProperty(this, vm => vm.IsPrivate, out _isPrivate)
                .RegisterWith(this);
        }

        /// <summary>
        /// Until Model is set, each helper holds its type's default: null for strings, false or 0
        /// for the others.
        /// </summary>
        public string Description
        {
            get
            {
                return _description.Value;
            }
        }

        public string Name
        {
            get
            {
                return _name.Value;
            }
        }

        public bool IsPrivate
        {
            get
            {
                return _isPrivate.Value;
            }
        }

        public int WorkoutCount
        {
            get
            {
                return _workoutCount.Value;
            }
        }
    }
}
