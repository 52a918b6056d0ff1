/*
 * Backs a data-loss warning with Continue and Cancel commands that both complete with true; only
 * Continue runs the confirmation callback carried by the model.
 */
using ReactiveUI;
using System.Reactive;
using System.Threading.Tasks;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels.Notifications
{
    public class WorkoutDataLossWarningViewModel : ViewModel<WorkoutDataLossWarningModel>
    {
        public WorkoutDataLossWarningViewModel(IAccessor accessor)
            : base(accessor)
        {
            Continue = ReactiveCommand.CreateFromTask<bool>(DoContinue);
            Cancel = ReactiveCommand.CreateFromTask<bool>(DoCancel);
        }

        public ReactiveCommand<Unit, bool> Continue { get; }

        public ReactiveCommand<Unit, bool> Cancel { get; }

        private Task<bool> DoContinue()
        {
            // Model must be set before Continue runs; the callback executes synchronously inside
            // the command.
            Model.OnConfirmed();
            return Task.FromResult(true);
        }

        private Task<bool> DoCancel()
        {
            // Cancel has no side effect beyond completing with the same true result as Continue.
            return Task.FromResult(true);
        }
    }

    public class WorkoutDataLossWarningModel
    {
        /// <summary>
        /// The callback is stored as given; a null value would only fail when Continue invokes it.
        /// </summary>
        public readonly System.Action OnConfirmed;
        public WorkoutDataLossWarningModel(System.Action onConfirmed)
        {
            OnConfirmed = onConfirmed;
        }
    }
}
