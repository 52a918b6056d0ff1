/*
 * Shows the invalid-FTP notification and forwards its two choices to the wrapped ride view model's
 * quit commands, each reporting true. While the notification is active, the shell is not allowed
 * to close.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;

namespace ElneTia.Client.Desktop.ViewModels.Notifications
{
	public class FtpIsInvalidViewModel : ViewModel<FtpIsInvalidModel>
	{
		public FtpIsInvalidViewModel(IAccessor accessor) : base(accessor)
		{
			Discard = ReactiveCommand.CreateFromTask(DoDiscard);
			Cancel = ReactiveCommand.CreateFromTask(DoCancel);
		}

		public ReactiveCommand<Unit, bool> Cancel { get; }

		public ReactiveCommand<Unit, bool> Discard { get; }
		public string Title => "Unable to calculate FTP.";

		private async Task<bool> DoDiscard()
		{
			// Discard waits for the ride's quit-discard command to finish before reporting true.
			await this.Model.RideViewModel.QuitDiscard.Execute();
			return true;
		}

		private Task<bool> DoCancel()
		{
			// Unlike discard, the quit-cancel command is not awaited here, and a completed true is
			// returned at once.
			this.Model.RideViewModel.QuitCancel.ExecuteCommand();
			return Task.FromResult(true);
		}

		protected override void OnIsActiveChanged()
		{
			// Closing is blocked while active and allowed again once inactive.
			GetDependency<ShellViewModel>().IsCloseAllowed = !IsActive;
		}
	}
}
