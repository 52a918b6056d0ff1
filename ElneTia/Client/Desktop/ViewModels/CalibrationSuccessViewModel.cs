/*
 * Presents a successful spindown calibration, with Accept and Retry commands that forward to the
 * same-named actions on the result model.
 */
using System;
using System.Threading;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class CalibrationSuccessViewModel : ViewModel<SpindownResultModel>
    {
        public CalibrationSuccessViewModel(IAccessor accessor) : base(accessor)
        {
            // Each command's task only returns true; its subscriber calls the model action,
            // reading Model at execution time, so Model must be set beforehand.
            Accept = ReactiveUI.ReactiveCommand.CreateFromTask((CancellationToken _) => Task.FromResult(true));
            Accept.Subscribe((_) => Model.Accept.ExecuteCommand());

            Retry = ReactiveUI.ReactiveCommand.CreateFromTask((CancellationToken _) => Task.FromResult(true));
            Retry.Subscribe((_) => Model.Retry.ExecuteCommand());
        }

        public ReactiveUI.ReactiveCommand<System.Reactive.Unit, bool> Accept { get; }

        public ReactiveUI.ReactiveCommand<System.Reactive.Unit, bool> Retry { get; }
    }
}
