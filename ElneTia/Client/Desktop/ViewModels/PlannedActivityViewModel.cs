/*
 * Presents one planned calendar activity. Every displayed value is recomputed from the model when
 * it changes, and each one notifies the view. OpenOnlineCommand opens the activity, or its
 * recurrence instance, through the URL service.
 */
using System;
using System.Reactive;
using System.Windows.Input;
using ReactiveUI;
using ElneTia.Client.Calendar;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class PlannedActivityViewModel : ViewModel<CalendarPlannedActivityData>
    {
        private DateTime? _date;
        private bool _isCompleted;
        private bool _isInPast;
        private string _displayNotes;
        private double? _distance;
        private TimeSpan? _duration;
        private int? _tss;

        public PlannedActivityViewModel(IAccessor accessor) : base(accessor)
        {
            // Model is read when the command executes, not when it is built. A recurring instance
            // opens by its recurrence index; otherwise the activity opens by id.
            OpenOnlineCommand = CreateCommand(s =>
            {
                if (Model.RecurrenceIndex.HasValue)
                {
                    s.OpenCalendarRecurrence(Member, Model.Id, Model.RecurrenceIndex.Value);
                }
                else
                {
                    s.OpenPlannedActivity(Member, Model.Id);
                }
            });
        }

        public DateTime? Date
        {
            get => _date;
            private set => this.RaiseAndSetIfChanged(ref _date, value);
        }

        public bool IsCompleted
        {
            get => _isCompleted;
            private set => this.RaiseAndSetIfChanged(ref _isCompleted, value);
        }

        public bool IsInPast
        {
            get => _isInPast;
            private set => this.RaiseAndSetIfChanged(ref _isInPast, value);
        }

        public string DisplayNotes
        {
            get => _displayNotes;
            private set => this.RaiseAndSetIfChanged(ref _displayNotes, value);
        }

        public double? Distance
        {
            get => _distance;
            private set => this.RaiseAndSetIfChanged(ref _distance, value);
        }

        public TimeSpan? Duration
        {
            get => _duration;
            private set => this.RaiseAndSetIfChanged(ref _duration, value);
        }

        public int? Tss
        {
            get => _tss;
            private set => this.RaiseAndSetIfChanged(ref _tss, value);
        }

        protected override void OnModelChanged()
        {
            // With no model, every value falls back to empty or false, so leftover values from a
            // previous model do not remain.
            Date = Model?.Date ?? default;
            DisplayNotes = Model?.DisplayNotes();
            Distance = Model?.DisplayDistance();
            Duration = Model?.DisplayDuration();
            IsCompleted = Model?.IsManualComplete ?? false;
            // Compares against midnight of today in the member's time. An activity dated yesterday
            // counts as past; one dated today at 08:00 does not, because it is not before today's
            // midnight. Date must be set first, since this reads it.
            IsInPast = Model != null && Date < Time.ToMemberTime(Member, DateTime.Now).Date;
            Tss = Model?.DisplayTss();
        }

        public ICommand OpenOnlineCommand { get; }

        /// <summary>
        /// Resolves IUrlService on each execution, runs the action synchronously, and completes at
        /// once with a single Unit.
        /// </summary>
        private ICommand CreateCommand(Action<IUrlService> action)
        {
            return ReactiveCommand.CreateFromTask(() =>
            {
                action.Invoke(GetDependency<IUrlService>());
                return System.Threading.Tasks.Task.FromResult(Unit.Default);
            });
        }
    }
}
