/*
 * Presents a calendar onboarding notification. Whenever the model changes, the plan flag is
 * refreshed from the model's current plan. Confirming opens the calendar for the current member
 * through a URL service that is resolved at that moment.
 */
using System.Reactive;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels.Notifications
{
	public class CalendarOnboardingViewModel : ViewModel<CalendarOnboardingModel>
	{
		private bool _isOnPlan;

		public CalendarOnboardingViewModel(IAccessor accessor) : base(accessor)
		{
			Confirm = ReactiveCommand.Create(DoConfirm);
		}

		public ReactiveCommand<Unit, Unit> Confirm { get; }

		public bool IsOnPlan
		{
			get => _isOnPlan;
			set => this.RaiseAndSetIfChanged(ref _isOnPlan, value);
		}

		protected override void OnModelChanged()
		{
			// A missing model or missing plan reads as "not on a plan" instead of throwing.
			IsOnPlan = this.Model?.CurrentPlan?.IsCurrentlyOnPlan ?? false;
		}

		private void DoConfirm()
		{
			Member member = Member;
			// Confirm does nothing unless there is both a member and a model.
			if (member == null || Model == null)
			{
				return;
			}

			IUrlService urlService = GetDependency<IUrlService>();
			urlService.OpenCalendar(member);
		}
	}
}
