/*
 * Presents one plan week: its text and figures, plus its workouts arranged by weekday. Constructor
 * pipelines watch properties under Model and feed ObservableAsPropertyHelper fields, passing
 * Description and Tips through StripHtml first. A separate subscription to Model itself calls
 * UpdateModel, which rebuilds the workout view models and fills the seven weekday slots. Dispose
 * disposes those workout view models and clears every slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Extensions;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class PlanWeekViewModel : ViewModel<PlanWeekModel>
    {
        // Since Week isn't a TRModel we need to do some moderately complicated things to bind it directly to the View:
        private readonly ObservableAsPropertyHelper<string> _name;
        private readonly ObservableAsPropertyHelper<string> _description;
        private readonly ObservableAsPropertyHelper<string> _tips;
        private readonly ObservableAsPropertyHelper<TimeSpan> _duration;
        private readonly ObservableAsPropertyHelper<double> _sortOrder;
        private readonly ObservableAsPropertyHelper<int> _totalTss;

        public PlanWeekViewModel(IAccessor accessor) : base(accessor)
        {
            // The text service is fetched once here and captured by the Description and Tips
            // pipelines.
            ITextService textService = accessor.Get<ITextService>();

            this.WhenAnyValue(vm => vm.Model.Name)
                .ToProperty(this, vm => vm.Name, out _name)
                .RegisterWith(this);

            // The second argument is a selector, so the exposed Description is the HTML-stripped
            // text rather than the raw model value.
            this.WhenAnyValue(vm => vm.Model.Description, textService.StripHtml)
                .ToProperty(this, vm => vm.Description, out _description)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.Tips, textService.StripHtml)
                .ToProperty(this, vm => vm.Tips, out _tips)
                .RegisterWith(this);

            // Pass-through Model Properties:

            this.WhenAnyValue(vm => vm.Model.Duration)
                .ToProperty(this, vm => vm.Duration, out _duration)
                .RegisterWith(this);

            // SortOrder is the value PlanViewModel orders the weeks by.
            this.WhenAnyValue(vm => vm.Model.SortOrder)
                     .ToProperty(this, vm => vm.SortOrder, out _sortOrder)
                     .RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.TotalTss)
                .ToProperty(this, vm => vm.TotalTss, out _totalTss)
                .RegisterWith(this);


            // Bind Model
            this.WhenAnyValue(vm => vm.Model)
                .Subscribe(UpdateModel)
                .RegisterWith(this);
        }

        public override void Dispose()
        {
            // Base disposal runs first, and each workout view model is then disposed before the
            // references are dropped.
            base.Dispose();

            if (Workouts != null)
            {
                foreach (PlanWorkoutViewModel workout in Workouts)
                {
                    workout.Dispose();
                }
            }

            Workouts = null;
            MondayWorkout = null;
            TuesdayWorkout = null;
            WednesdayWorkout = null;
            ThursdayWorkout = null;
            FridayWorkout = null;
            SaturdayWorkout = null;
            SundayWorkout = null;
        }

        #region Public Properties

        public string Name => _name.Value;
        public string Description => _description.Value;
        public string Tips => _tips.Value;
        /// <summary>
        /// Computed from the stripped Tips, so tips made only of markup or whitespace count as
        /// absent.
        /// </summary>
        public bool HasTips => !string.IsNullOrWhiteSpace(Tips);
        public TimeSpan Duration => _duration.Value;
        public double SortOrder => _sortOrder.Value;
        public int TotalTss => _totalTss.Value;

        /// <summary>
        /// These are plain auto-properties, so assigning them in UpdateModel raises no
        /// property-change notification.
        /// </summary>
        public IEnumerable<PlanWorkoutViewModel> Workouts { get; private set; }
        public PlanWorkoutViewModel MondayWorkout { get; private set; }
        public PlanWorkoutViewModel TuesdayWorkout { get; private set; }
        public PlanWorkoutViewModel WednesdayWorkout { get; private set; }
        public PlanWorkoutViewModel ThursdayWorkout { get; private set; }
        public PlanWorkoutViewModel FridayWorkout { get; private set; }
        public PlanWorkoutViewModel SaturdayWorkout { get; private set; }
        public PlanWorkoutViewModel SundayWorkout { get; private set; }

        #endregion

        private void UpdateModel(PlanWeekModel model)
        {
            // A null model clears the workouts and all seven day slots instead of leaving the
            // previous week's values.
            if (model == null)
            {
                Workouts = null;
                MondayWorkout = null;
                TuesdayWorkout = null;
                WednesdayWorkout = null;
                ThursdayWorkout = null;
                FridayWorkout = null;
                SaturdayWorkout = null;
                SundayWorkout = null;
                return;
            }

            // One workout view model is created per model workout, and each day slot then takes
            // the first one whose DayOfWeekEnumEquivalent matches. If two workouts fall on a
            // Tuesday, both are in Workouts but only the first fills TuesdayWorkout, and a day
            // with no workout stays null.
            Workouts = Model.Workouts.Select(x => new PlanWorkoutViewModel(Accessor){ Model = x}).ToArray();
            MondayWorkout = Workouts.FirstOrDefault(x => x.DayOfWeekEnumEquivalent == DayOfWeek.Monday);
            TuesdayWorkout = Workouts.FirstOrDefault(x => x.DayOfWeekEnumEquivalent == DayOfWeek.Tuesday);
            WednesdayWorkout = Workouts.FirstOrDefault(x => x.DayOfWeekEnumEquivalent == DayOfWeek.Wednesday);
            ThursdayWorkout = Workouts.FirstOrDefault(x => x.DayOfWeekEnumEquivalent == DayOfWeek.Thursday);
            FridayWorkout = Workouts.FirstOrDefault(x => x.DayOfWeekEnumEquivalent == DayOfWeek.Friday);
            SaturdayWorkout = Workouts.FirstOrDefault(x => x.DayOfWeekEnumEquivalent == DayOfWeek.Saturday);
            SundayWorkout = Workouts.FirstOrDefault(x => x.DayOfWeekEnumEquivalent == DayOfWeek.Sunday);
        }
    }
}
