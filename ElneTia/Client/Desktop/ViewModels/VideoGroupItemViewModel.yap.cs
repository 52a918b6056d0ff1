/*
 * Exposes the wrapped model's Name, WorkoutCount, Logo and Description as read-only properties.
 * The constructor builds a ReactiveUI pipeline for each one and hands it to Register.
 */
using ReactiveUI;
using ElneTia.Client.Desktop.Models;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class VideoGroupItemViewModel : ItemViewModel<VideoGroupModel>
    {

        private readonly ObservableAsPropertyHelper<string> _name;
        private readonly ObservableAsPropertyHelper<int> _workoutCount;
        private readonly ObservableAsPropertyHelper<object> _logo;
        private readonly ObservableAsPropertyHelper<string> _description;

        public VideoGroupItemViewModel()
        {
            
            // WhenAny on the path Model.Name emits again when the Model instance is replaced and
            // when its Name raises a change, so the property follows both. The other three
            // properties repeat this pattern.
            Register(
                this.WhenAny(vm => vm.Model.Name, x => x.Value).ToProperty(this, viewModel => viewModel.Name, out _name));
            Register(this.WhenAny(vm => vm.Model.WorkoutCount, x => x.Value).ToProperty(this, viewModel => viewModel.WorkoutCount,
                out _workoutCount));
            Register(this.WhenAny(vm => vm.Model.Logo, x => x.Value).ToProperty(this, viewModel => viewModel.Logo,
                out _logo));
            Register(
                this.WhenAny(vm => vm.Model.Description, x => x.Value).ToProperty(this, viewModel => viewModel.Description,
                    out _description));
        }

        public string Name => _name.Value;
        public int WorkoutCount => _workoutCount.Value;
        public object Logo => _logo.Value;
        public string Description => _description.Value;
    }
}
