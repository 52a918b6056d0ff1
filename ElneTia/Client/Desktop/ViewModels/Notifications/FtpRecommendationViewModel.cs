/*
 * Lets the user review and edit a recommended FTP. When a model arrives, the current FTP, the
 * editable new FTP (seeded with the recommendation) and the discard-button flag are copied from
 * it. Every edit to NewFtp re-runs the validity check into FtpError. Save, ignore and discard each
 * hand the choice to the model, which then signals the waiting caller.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Domain;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Utilities;

namespace ElneTia.Client.Desktop.ViewModels.Notifications
{
	public class FtpRecommendationViewModel : ViewModel<FtpRecommendationModel>
	{
		private readonly ObservableAsPropertyHelper<int> _currentFtp;

		private int _newFtp;

		private bool _showDiscardButton;

		private bool _ftpError;

		public FtpRecommendationViewModel(IAccessor accessor) : base(accessor)
		{
			// CurrentFtp reads 0 until a model supplies a value.
			this.WhenAnyValue(vm => vm.Model.CurrentFtp).ToProperty(this, vm => vm.CurrentFtp, out _currentFtp, 0).RegisterWith(this);
			// Seeding goes through the NewFtp setter, so FtpError is also evaluated for the
			// recommended value.
			this.WhenAnyValue(vm => vm.Model.RecommendedFtp).Subscribe(x => NewFtp = x).RegisterWith(this);
			this.WhenAnyValue(vm => vm.Model.ShowDiscardButton).Subscribe(x => ShowDiscardButton = x).RegisterWith(this);
			SaveFtp = ReactiveCommand.CreateFromTask(async _ => await DoCompleteAsync(acceptNewValue: true));
			Ignore = ReactiveCommand.CreateFromTask(async _ => await DoCompleteAsync(acceptNewValue: false));
			DiscardWorkout = ReactiveCommand.CreateFromTask(_ => DoDiscardWorkoutAsync());
		}

		public int CurrentFtp => _currentFtp.Value;

		public int NewFtp
		{
			get => _newFtp;
			set
			{
				this.RaiseAndSetIfChanged(ref _newFtp, value);
				// FtpError is recomputed on every assignment, even when RaiseAndSetIfChanged finds
				// no change.
				FtpError = !Calculations.IsFtpValid(value);
			}
		}

		public ReactiveCommand<Unit, bool> SaveFtp { get; }

		public ReactiveCommand<Unit, bool> Ignore { get; }

		public ReactiveCommand<Unit, bool> DiscardWorkout { get; }

		public bool ShowDiscardButton
		{
			get => _showDiscardButton;
			set => this.RaiseAndSetIfChanged(ref _showDiscardButton, value);
		}

		public string Title => "New FTP!";

		private async Task<bool> DoCompleteAsync(bool acceptNewValue)
		{
			Logger.WriteLine($"DoCompleteAsync [AppFlow] - {acceptNewValue}", this.GetType().Name);
			// Ignoring still passes the edited NewFtp, so the model stores it as UpdatedFtp
			// alongside IgnoreFtp.
			Model.FinishFtpRecommendation(acceptNewValue, NewFtp);

			return await Task.FromResult(true);
		}

		private Task<bool> DoDiscardWorkoutAsync()
		{
			Logger.WriteLine($"DoDiscardWorkoutAsync [AppFlow]", GetType().Name);
			Model.DiscardWorkout();

			return Task.FromResult(true);
		}

		protected override void OnModelChanged()
		{
			// The base handling runs first; the override adds only a log line.
			base.OnModelChanged();
			
			if (Model != null)
			{
				LogWriter.WriteLine($"Recommending user change FTP to {Model.RecommendedFtp}.");
			}
		}

		public bool FtpError
		{
			get => _ftpError;
			private set => this.RaiseAndSetIfChanged(ref _ftpError, value);
		}
	}
}
