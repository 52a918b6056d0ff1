/*
 * Projects a planned calendar activity into display-ready values. Whenever the model changes,
 * OnModelChanged recomputes each property, and the private setters raise change notifications only
 * when a value actually changes. The current member's setting decides the units.
 */
using System;
using ReactiveUI;
using ElneTia.Client.Calendar;
using ElneTia.Client.Interfaces;
using ElneTia.Model.Enums;

namespace ElneTia.Client.Desktop.ViewModels
{
	public class PlannedActivityItemViewModel : ItemViewModel<CalendarPlannedActivityData>
	{
		private readonly IMemberService _memberService;

		private bool _isMetric;
		private TimeSpan? _duration;
		private bool _isComplete;
		private RacePriority _racePriority;
		private TimeSpan? _timeOfDay;
		private int? _tss;
		private int? _distance;

		public PlannedActivityItemViewModel(IMemberService memberService)
		{
			// The member service is required because IsMetric is read from its current member on
			// every model change.
			_memberService = memberService ?? throw new ArgumentNullException(nameof(memberService));
		}

		protected override void OnModelChanged()
		{
			base.OnModelChanged();

			// TimeOfDay arrives as a number of seconds, so 3600 becomes a TimeSpan of one hour. It
			// is cleared even when there is no model, while the later properties keep their last
			// values in that case.
			if (Model?.TimeOfDay != null)
			{
				TimeOfDay = TimeSpan.FromSeconds(Model.TimeOfDay.Value);
			}
			else
			{
				TimeOfDay = null;
			}

			// Without a model there is nothing further to project.
			if (Model == null)
			{
				return;
			}

			var distance = Model.DisplayDistance();
			// Math.Round rounds midpoints to even, so 12.5 shows as 12 and 13.5 as 14. A missing
			// distance stays null.
			Distance = distance == null ? (int?) null : (int) Math.Round(distance.Value);

			Duration = Model.DisplayDuration();
			Tss = Model.DisplayTss();

			// A whitespace-only WorkoutRecordId counts as absent, so only a manual mark or a real
			// record id makes the activity complete.
			IsComplete = Model.IsManualComplete || !string.IsNullOrWhiteSpace(Model.WorkoutRecordId);
			RacePriority = Model.RacePriority;

			// Without a current member, metric units are assumed.
			IsMetric = _memberService.CurrentMember?.IsMetric ?? true;
		}

		public bool IsMetric
		{
			get => _isMetric;
			private set => this.RaiseAndSetIfChanged(ref _isMetric, value);
		}

		public TimeSpan? Duration
		{
			get => _duration;
			private set => this.RaiseAndSetIfChanged(ref _duration, value);
		}

		public bool IsComplete
		{
			get => _isComplete;
			private set => this.RaiseAndSetIfChanged(ref _isComplete, value);
		}

		public RacePriority RacePriority
		{
			get => _racePriority;
			private set => this.RaiseAndSetIfChanged(ref _racePriority, value);
		}

		public TimeSpan? TimeOfDay
		{
			get => _timeOfDay;
			private set => this.RaiseAndSetIfChanged(ref _timeOfDay, value);
		}

		public int? Tss
		{
			get => _tss;
			private set => this.RaiseAndSetIfChanged(ref _tss, value);
		}

		public int? Distance
		{
			get => _distance;
			private set => this.RaiseAndSetIfChanged(ref _distance, value);
		}
	}
}
