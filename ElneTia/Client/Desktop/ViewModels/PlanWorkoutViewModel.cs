/*
 * Turns one plan workout projection into display values and a navigation command. OnModelChanged
 * copies and converts the model's fields into plain properties, and NavigateToWorkout yields the
 * workout's id for PlanViewModel's merged navigation subscription.
 */
using System;
using System.Reactive;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Extensions;
using ElneTia.Client.Queries;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class PlanWorkoutViewModel : ViewModel<PlanWorkoutProjection>
    {
        public PlanWorkoutViewModel(IAccessor accessor) : base(accessor)
        {
            // The command reads Model when it runs, not when it is built, so it returns the id of
            // the current model's workout.
            NavigateToWorkout = ReactiveCommand.CreateFromTask(_ => System.Threading.Tasks.Task.FromResult(Model.Workout.Id));
        }

        public ReactiveCommand<Unit, int> NavigateToWorkout { get; }

        #region Public Properties

        public string Name { get; private set; }
        public string Description { get; private set; }
        public int DayOfWeek { get; private set; }
        public DayOfWeek DayOfWeekEnumEquivalent { get; private set; }
        public int Minutes { get; private set; }
        public int Tss { get; private set; }
        public double IntensityFactor { get; private set; }
        public string Zones { get; private set; }
        public bool HasInstructions { get; private set; }
        public bool IsVideoWorkout { get; private set; }
        public bool IsCustomWorkout { get; private set; }
        public IFileId Image { get; private set; }
        public bool HasPrescribedValues { get; private set; }

        #endregion

        /// <summary>
        /// The setters are private auto-properties, so these assignments raise no change
        /// notifications. With no model, the previous values stay.
        /// </summary>
        protected override void OnModelChanged()
        {
            if (!ModelExists)
            {
                return;
            }

            Name = Model.Name;
            Description = Model.Workout.Description;
            DayOfWeek = Model.DayOfWeek;
            DayOfWeekEnumEquivalent = Model.DayOfWeekEnumEquivalent;
            // Both casts truncate, so a 45.9-minute workout shows 45 minutes and a TSS of 59.8
            // shows 59.
            Minutes = (int)Model.Duration.TotalMinutes;
            Tss = (int)Model.Tss;
            IntensityFactor = Model.IntensityFactor;
            // Zone entries are joined with a comma and a space into one display string.
            Zones = string.Join(", ", Model.Workout.GetZones());
            HasInstructions = Model.Workout.HasText;
            IsVideoWorkout = Model.Workout.HasVideo;
            IsCustomWorkout = Model.Workout.IsCustom;
            Image = Model.Workout.GetImageFileId();
            HasPrescribedValues = Model.Workout.HasPrescribedValues;
        }
    }
}
