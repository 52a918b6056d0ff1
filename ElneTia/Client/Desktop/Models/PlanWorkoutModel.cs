/*
 * Pairs a plan workout record with its WorkoutModel and exposes the plan day as a bindable
 * property. Selected WorkoutModel changes are relayed as a change of this object's WorkoutModel
 * property, so bindings that read through it re-evaluate. DayOfWeek is copied from the record by
 * Refresh and can then be set on its own.
 */
using System;
using ReactiveUI;
using ElneTia.Client.Domain;

namespace ElneTia.Client.Desktop.Models
{
    public class PlanWorkoutModel : ReactiveObject
    {
        public PlanWorkoutModel(PlanWorkout planWorkout, WorkoutModel model)
        {
            if (planWorkout == null)
            {
                throw new ArgumentNullException(nameof(planWorkout));
            }

            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            PlanWorkout = planWorkout;
            WorkoutModel = model;
            // Only Duration, Tss and IntensityFactor changes are forwarded. The handler is never
            // removed, so the WorkoutModel keeps this object reachable for as long as it is alive.
            WorkoutModel.PropertyChanged += (s, e) =>
                                            {
                                                if (e.PropertyName == nameof(WorkoutModel.Duration) ||
                                                    e.PropertyName == nameof(WorkoutModel.Tss) ||
                                                    e.PropertyName == nameof(WorkoutModel.IntensityFactor))
                                                {
                                                    this.RaisePropertyChanged(nameof(WorkoutModel));
                                                }
                                            };
            Refresh();
        }

        public int Id => PlanWorkout.Id;
        public PlanWorkout PlanWorkout { get; }
        public Workout Workout => WorkoutModel.Workout;

        public WorkoutModel WorkoutModel { get; }

        public int DayOfWeek
        {
            get { return _dayOfWeek; }
            // Setting this changes only the local value, not PlanWorkout.DayOfWeek; a later
            // Refresh overwrites it with the record's value.
            set { this.RaiseAndSetIfChanged(ref _dayOfWeek, value); }
        }

        public int WorkoutId => PlanWorkout.WorkoutId;
        public int PlanId => PlanWorkout.PlanId;
        public int Week => PlanWorkout.Week;

        public void Refresh()
        {
            DayOfWeek = PlanWorkout.DayOfWeek;
        }

        private int _dayOfWeek;
    }
}
