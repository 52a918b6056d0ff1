/*
 * Holds an FTP recommendation shown to the user and carries the user's answer back. The view model
 * calls FinishFtpRecommendation or DiscardWorkout. These set the result, and for finish also the
 * chosen FTP, and then emit on Done. Whoever subscribes to Done then reads the answer from
 * ProposeFtpChangeResult and UpdatedFtp.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using ReactiveUI;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels.Notifications
{
	public class FtpRecommendationModel : ReactiveObject
	{
		private ProposeFtpChangeResult _acceptNewFtpValue;

		/// <summary>
		/// This is a plain subject, so a subscriber that attaches after a signal misses it, and
		/// every finish or discard call emits again.
		/// </summary>
		private readonly ISubject<Unit> _done = new Subject<Unit>();

		public FtpRecommendationModel(int currentFtp, int recommendedFtp, bool showDiscardButton)
		{
			CurrentFtp = currentFtp;
			RecommendedFtp = recommendedFtp;
			ShowDiscardButton = showDiscardButton;
		}

		public int CurrentFtp { get; }

		public IObservable<Unit> Done => _done;

		public ProposeFtpChangeResult ProposeFtpChangeResult
		{
			get => _acceptNewFtpValue;
			private set => this.RaiseAndSetIfChanged(ref _acceptNewFtpValue, value);
		}

		public int RecommendedFtp { get; }

		public bool ShowDiscardButton { get; }

		public int? UpdatedFtp { get; private set; }

		/// <summary>
		/// Sets the updated FTP and the result before signalling, so Done subscribers see final
		/// values. Accepting maps to AcceptFtp and declining to IgnoreFtp.
		/// </summary>
		public void FinishFtpRecommendation(bool accepted, int? updatedFtp)
		{
			UpdatedFtp = updatedFtp;
			ProposeFtpChangeResult = accepted ? ProposeFtpChangeResult.AcceptFtp : ProposeFtpChangeResult.IgnoreFtp;
			_done.OnNext(Unit.Default);
		}

		public void DiscardWorkout()
		{
			// Discarding leaves UpdatedFtp as it was.
			ProposeFtpChangeResult = ProposeFtpChangeResult.DiscardWorkout;
			_done.OnNext(Unit.Default);
		}
	}
}
