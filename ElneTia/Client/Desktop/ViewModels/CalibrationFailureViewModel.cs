/*
 * Presents a failed spindown calibration, showing the result model's error message and forwarding
 * Cancel to the model's Accept action and TryAgain to its Retry action.
 */
using ElneTia.Client.Desktop.Models;
using ElneTia.Interfaces;
using ReactiveUI;
using System;
using System.Threading;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class CalibrationFailureViewModel : ViewModel<SpindownResultModel>
    {
        public CalibrationFailureViewModel(IAccessor accessor) : base(accessor)
        {
            // The task just yields true; the subscription reads Model only when the command fires,
            // so Model must be set first.
            Cancel = ReactiveUI.ReactiveCommand.CreateFromTask((CancellationToken _) => Task.FromResult(true));
            Cancel.Subscribe((_) => Model.Accept.ExecuteCommand());

            TryAgain = ReactiveUI.ReactiveCommand.CreateFromTask((CancellationToken _) => Task.FromResult(true));
            TryAgain.Subscribe((_) => Model.Retry.ExecuteCommand());
        }

        public ReactiveUI.ReactiveCommand<System.Reactive.Unit, bool> Cancel { get; }

        public ReactiveUI.ReactiveCommand<System.Reactive.Unit, bool> TryAgain { get; }

        public string ErrorMessage => Model.ErrorMessage;
    }
}
