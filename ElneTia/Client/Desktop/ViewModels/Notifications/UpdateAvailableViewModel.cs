/*
 * Backs the update-available notification with one command that asks the update service to restart
 * the app and then yields true.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels.Notifications
{
    public class UpdateAvailableViewModel:ViewModel<object>
    {
        private readonly IAppUpdateService _updateService;

        public UpdateAvailableViewModel(IAccessor accessor, IAppUpdateService updateService)
            : base(accessor)
        {
            if (updateService == null) throw new ArgumentNullException("updateService");

            _updateService = updateService;
            // CreateFromTask<bool> gives a parameterless (Unit) command whose single output is
            // DoRestart's bool.
            RestartApp = ReactiveCommand.CreateFromTask<bool>(DoRestart);
        }

        public ReactiveCommand<Unit, bool> RestartApp { get; }

        private Task<bool> DoRestart()
        {
            // RestartApp is called synchronously, and the already completed true task is returned
            // after it.
            _updateService.RestartApp();
            return Task.FromResult(true);
        }
    }
}
