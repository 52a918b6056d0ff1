/*
 * Presents the end-of-workout choices and forwards each one to the ride view model's quit
 * commands, together with the app state stored in the model. Save is enabled only while the ride's
 * player says the workout can be saved. While this view model is active, the shell is told that
 * closing is not allowed.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;

namespace ElneTia.Client.Desktop.ViewModels.Notifications
{
    public class WorkoutEndViewModel : ViewModel<WorkoutEndModel>
    {
        public WorkoutEndViewModel(IAccessor accessor)
            : base(accessor)
        {
            // WhenAnyValue tracks the whole property chain, so Save's enabled state updates when
            // Model, RideViewModel, Player or CanSaveWorkout changes.
            Save = ReactiveCommand.CreateFromTask<bool>(async _ => await DoSave(), this.WhenAnyValue(vm => vm.Model.RideViewModel.Model.Player.CanSaveWorkout));

            Discard = ReactiveCommand.CreateFromTask<bool>(async _ => await DoDiscard());

            Cancel = ReactiveCommand.CreateFromTask<bool>(async _ => await DoCancel());
        }

        public ReactiveCommand<Unit, bool> Save { get; }

        private async Task<bool> DoSave()
        {
            Logger.WriteLine($"DoSave [AppFlow] - AppState: {Model.AppState}", GetType().Name);
            // Awaiting the Execute observable holds this command until QuitSave finishes, so true
            // is emitted only after the save path has run.
            await Model.RideViewModel.QuitSave.Execute(Model.AppState);
            return true;
        }

        public ReactiveCommand<Unit, bool> Discard { get; }

        private async Task<bool> DoDiscard()
        {
            Logger.WriteLine($"DoDiscard [AppFlow] - AppState: {Model.AppState}", GetType().Name);
            await Model.RideViewModel.QuitDiscard.Execute(Model.AppState);
            return true;
        }

        public ReactiveCommand<Unit, bool> Cancel { get; }

        private Task<bool> DoCancel()
        {
            Logger.WriteLine($"DoCancel [AppFlow] - AppState: {Model.AppState}", GetType().Name);
            // Unlike Save and Discard, QuitCancel is started with a null parameter and not
            // awaited, so Cancel completes at once.
            Model.RideViewModel.QuitCancel.ExecuteCommand(null);
            return Task.FromResult(true);
        }

        protected override void OnIsActiveChanged()
        {
            // The two flags are kept inverse: an active IsActive of true sets IsCloseAllowed to
            // false, and deactivation allows closing again.
            GetDependency<ShellViewModel>().IsCloseAllowed = !IsActive;
        }
    }

    public class WorkoutEndModel
    {
        /// <summary>
        /// A null ride view model is rejected because every command dereferences it; AppState falls
        /// back to Unknown when none is given.
        /// </summary>
        public WorkoutEndModel(RideViewModel rideViewModel, AppState appState = AppState.Unknown)
        {
            if (rideViewModel == null) throw new ArgumentNullException("rideViewModel");
            RideViewModel = rideViewModel;
            AppState = appState;
        }

        public AppState AppState { get; }

        public RideViewModel RideViewModel { get; }
    }
}
