/*
 * Carries one calibration outcome for display: an error message that defaults to a retry prompt,
 * plus Accept and Retry commands that each just complete with true.
 */
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;

namespace ElneTia.Client.Desktop.Models
{
    public class SpindownResultModel: ReactiveObject
    {
        public string ErrorMessage { get; set; } = "The calibration failed unexpectedly. Would you like to try again?";
        public ReactiveCommand<Unit, bool> Accept =
            ReactiveCommand.CreateFromTask((CancellationToken _) => Task.FromResult(true));
        public ReactiveCommand<Unit, bool> Retry =
            ReactiveCommand.CreateFromTask((CancellationToken _) => Task.FromResult(true));
    }
}
