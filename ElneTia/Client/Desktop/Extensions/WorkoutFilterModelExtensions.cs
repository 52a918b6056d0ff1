/*
 * Decides whether a workout passes the user's filter. Selected zone, intensity and duration labels
 * are looked up in three static tables of predicates. Each category passes when nothing is
 * selected in it, or when any selected label is known and its predicate accepts the workout. All
 * categories, the instructions requirement and the name search must pass together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.WellKnown;

namespace ElneTia.Client.Desktop.Extensions
{
    public static class WorkoutFilterModelExtensions
    {
        /// <summary>
        /// Buckets test an integer against fixed bounds. The bounds include both ends, so a value
        /// of exactly 5400 satisfies both the sixty-to-ninety and the ninety-to-two-hours entries
        /// and matches if either one is selected.
        /// </summary>
        [UsedImplicitly]
        static readonly Dictionary<string, Func<int, bool>> DurationMap = new Dictionary<string, Func<int, bool>>
            {
                { DurationDescriptions.LessThanOneHour, ticks => ticks < 3600 },
                { DurationDescriptions.SixtyToNinetyMinutes, ticks => ticks >= 3600 && ticks <= 5400 },
                { DurationDescriptions.NinetyMinutesToTwoHours, ticks => ticks >= 5400 && ticks <= 7200 },
                { DurationDescriptions.TwoToThreeHours, ticks => ticks >= 7200 && ticks <= 10800 },
                { DurationDescriptions.ThreeHoursOrMore, ticks => ticks >= 10800 },
            };

        /// <summary>
        /// Ranges are half-open and do not overlap, so each value falls in exactly one bucket: 0.8
        /// fails 0.55 to 0.75 and passes 0.75 to 0.95, so it counts as Hard.
        /// </summary>
        [UsedImplicitly]
        static readonly Dictionary<string, Func<double, bool>> IntensityFactorMap = new Dictionary<string, Func<double, bool>>
            {              
                { IntensityDescriptions.Recovery, @if => @if < 0.55 },
                { IntensityDescriptions.Moderate, @if => @if >= 0.55 && @if < 0.75 },
                { IntensityDescriptions.Hard, @if => @if >= 0.75 && @if < 0.95 },
                { IntensityDescriptions.Intense, @if => @if >= 0.95 && @if < 1.05 },
                { IntensityDescriptions.Insane, @if => @if >= 1.05 },
            };

        /// <summary>
        /// Each zone label maps to one boolean flag on the workout; a workout with several flags
        /// set can match several labels.
        /// </summary>
        [UsedImplicitly]
        static readonly Dictionary<string, Func<Domain.Workout, bool>> ZoneMap = new Dictionary<string, Func<Domain.Workout, bool>>
            {
                { ZoneDescriptions.Anaerobic, workout => workout.IsAnaerobic },
                { ZoneDescriptions.Endurance, workout => workout.IsEndurance },
                { ZoneDescriptions.Sprint, workout => workout.IsSprint },
                { ZoneDescriptions.SweetSpot, workout => workout.IsSweetSpot },
                { ZoneDescriptions.Tempo, workout => workout.IsTempo },
                { ZoneDescriptions.Threshold, workout => workout.IsThreshold},
                { ZoneDescriptions.Vo2Max, workout => workout.IsVO2Max }
            };

        /// <summary>
        /// The filter must be non-null because Term is read from it directly. A null workout never
        /// matches.
        /// </summary>
        public static bool Matches(this WorkoutFilterModel filter, WorkoutModel workoutModel)
        {
            if (workoutModel == null)
                return false;

            // Both the term and the workout name are lowercased, so the search is
            // case-insensitive, and a null or empty term matches every name.
            var term = filter.Term?.ToLowerInvariant();

            // The instructions clause rejects a workout only when the filter asks for instructions
            // and the workout has none. A null name fails any non-empty term.
            var matches = filter.MatchesZone(workoutModel.Workout)
                && filter.MatchesIntensityFactor(workoutModel.IntensityFactor)
                && filter.MatchesDuration(workoutModel.TotalTicks)
                && !(filter.HasInstructions && !workoutModel.HasInstructions)
                && (string.IsNullOrEmpty(term) || ((workoutModel.Name?.ToLowerInvariant().Contains(term) ?? false)));

            if (matches)
                return true;

            //special case to allow the text 'ftp' to fine tune the list.
            return workoutModel.IsRampTest && term == "ftp";
        }

        static bool MatchesZone(this WorkoutFilterModel model, Domain.Workout workout)
        {
            // No selected zone means this category does not narrow the list.
            if (!model.Zones.Any())
                return true;

            // A label missing from ZoneMap is skipped rather than throwing; if every selected
            // label is unknown, the workout fails.
            return model.Zones.Any(z => ZoneMap.ContainsKey(z) && ZoneMap[z].Invoke(workout));
        }

        static bool MatchesIntensityFactor(this WorkoutFilterModel filterModel, double intensityFactor)
        {
            if (!filterModel.Intensities.Any())
                return true;

            // Same rule as zones: any known selected band whose range holds the value passes.
            return filterModel.Intensities.Any(i => IntensityFactorMap.ContainsKey(i) && IntensityFactorMap[i].Invoke(intensityFactor));
        }

        static bool MatchesDuration(this WorkoutFilterModel model, int totalTicks)
        {
            if (!model.Durations.Any())
                return true;

            // Same rule again, over the duration buckets and the workout's TotalTicks.
            return model.Durations.Any(d => DurationMap.ContainsKey(d) && DurationMap[d].Invoke(totalTicks));
        }
    }
}
